/*
 * Persistence contract with paired save and load for an EG2 list, the last EG2 used and the last
 * SiteConfigFile.
 */
using Xamarin.Forms;
using evbeRo;
using evbeRo.Items;
using evbeRo.Util;


using System.Collections.ObjectModel;



namespace evbeRo.Interface
{
    public interface ISaveAndLoadManualEG2s
    {

        EG2 LoadLastEG2();
        void SaveLastEG2(EG2 lastEg2);
        void Save(ObservableCollection<EG2> list);
        void SaveLastConfig(SiteConfigFile config);
        ObservableCollection<EG2> Load();

        SiteConfigFile LoadLastConfig();


    }
}
