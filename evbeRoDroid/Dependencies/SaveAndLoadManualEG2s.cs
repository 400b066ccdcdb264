/*
 * Keeps three XML files in the Personal folder: the manual EG2 list, the last EG2 and the last
 * SiteConfigFile. Every load and save takes one static lock, so these methods never overlap with
 * each other inside the process. A save deletes the old file and then writes a new one with
 * CreateNew. A load returns null when the file is missing or cannot be deserialized.
 */
using System.IO;
using evbeRo.Items;
using evbeRo.Interface;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using evbeRo.Droid.Dependencies;
using evbeRo.Util;

namespace evbeRo.Droid.Dependencies
{
    public class SaveAndLoadManualEG2s : ISaveAndLoadManualEG2s
    {
        /// <summary>
        /// Resolves a bare file name inside the user's Personal folder.
        /// </summary>
        string GetFilePath(string fileName)
        {

            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string path = Path.Combine(documentsPath, fileName);
            return path;
        }

        static string SAVED_EG2_FILE_LIST = "EG2_MANUAL.xml";
        static string SAVED_LAST_CONFIG = "LAST_CONFIG.xml";
        static string SAVED_LAST_EG2 = "LAST_EG2.xml";
        /// <summary>
        /// Static, so the lock is shared by every instance of this class.
        /// </summary>
        static readonly object _locker = new object();

        /// <summary>
        /// A missing file raises FileNotFoundException, which is logged and gives null. A
        /// deserialize error is logged, leaves e null and still closes the reader. Other I/O
        /// exceptions are not caught here and reach the caller.
        /// </summary>
        public EG2 LoadLastEG2()
        {
            try
            {
                lock (_locker)
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(EG2));
                    TextReader tr = new StreamReader(new FileStream(GetFilePath(SAVED_LAST_EG2), FileMode.Open));
                    EG2 e = null;

                    try
                    {
                        e = (EG2)deserializer.Deserialize(tr);
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        tr.Close();
                    }


                    return e;
                }
            }
            catch (FileNotFoundException ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return null;

        }

        public void SaveLastEG2(EG2 lastEg2)
        {
            lock (_locker)
            {
                // Delete does not throw when the file is absent. It clears the way for CreateNew,
                // which would fail on an existing file. Passing null therefore leaves no file, and
                // LoadLastEG2 then returns null.
                System.IO.File.Delete(GetFilePath(SAVED_LAST_EG2));

                if (lastEg2 != null)
                {
                    var serializer = new XmlSerializer(typeof(EG2));
                    TextWriter tw = new StreamWriter(new FileStream(GetFilePath(SAVED_LAST_EG2), FileMode.CreateNew));
                    serializer.Serialize(tw, lastEg2);
                    tw.Close();
                }
            }
        }

        /// <summary>
        /// Same delete-then-write steps as SaveLastEG2; a null config just removes the stored one.
        /// </summary>
        public void SaveLastConfig(SiteConfigFile config)
        {
            lock (_locker)
            {
                System.IO.File.Delete(GetFilePath(SAVED_LAST_CONFIG));

                if(config != null)
                {
                    var serializer = new XmlSerializer(typeof(SiteConfigFile));
                    TextWriter tw = new StreamWriter(new FileStream(GetFilePath(SAVED_LAST_CONFIG), FileMode.CreateNew));
                    serializer.Serialize(tw, config);
                    tw.Close();
                }
            }

        }


        /// <summary>
        /// Same failure handling as LoadLastEG2: a missing file or bad XML gives null.
        /// </summary>
        public SiteConfigFile LoadLastConfig()
        {
            try
            {
                lock (_locker)
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(SiteConfigFile));
                    TextReader tr = new StreamReader(new FileStream(GetFilePath(SAVED_LAST_CONFIG), FileMode.Open));
                    SiteConfigFile e = null;
                    try
                    {
                        e = (SiteConfigFile)deserializer.Deserialize(tr);
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        tr.Close();
                    }

                    return e;
                }
            }
            catch (FileNotFoundException ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
          
            return null;
        }
        /// <summary>
        /// Returns null, not an empty collection, when nothing has been saved yet or the XML cannot
        /// be read.
        /// </summary>
        public ObservableCollection<EG2> Load()
        {
            try
            {
                lock (_locker)
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(ObservableCollection<EG2>));
                    TextReader tr = new StreamReader(new FileStream(GetFilePath(SAVED_EG2_FILE_LIST), FileMode.Open));
                    ObservableCollection<EG2> list = null;

                    try
                    {
                        list = (ObservableCollection<EG2>)deserializer.Deserialize(tr);
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        tr.Close();
                    }
               

                    return list;
                }
            }
            catch (FileNotFoundException ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// Unlike the other save methods, this one has no null branch; whatever list is passed is
        /// serialized.
        /// </summary>
        public void Save(ObservableCollection<EG2> list)
        {
            lock (_locker)
            {
                System.IO.File.Delete(GetFilePath(SAVED_EG2_FILE_LIST));

                var serializer = new XmlSerializer(typeof(ObservableCollection<EG2>));
                TextWriter tw = new StreamWriter(new FileStream(GetFilePath(SAVED_EG2_FILE_LIST), FileMode.CreateNew));
                serializer.Serialize(tw, list);
                tw.Close();
            }
        }
    }
}
