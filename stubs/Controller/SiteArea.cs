// Stands in for the lighting controller unit, which is not available on this machine:
// the live state of one area (its scenes, current scene and channel levels) and how it is built
// from a served configuration file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ControllerStub
{
    internal class SiteArea
    {
        public SiteArea(uint number)
        {
            Number = number;
        }

        public uint Number { get; }

        /// <summary>0 until the file or the app selects one (0 is also a valid scene number).</summary>
        public uint CurrentScene { get; set; }

        /// <summary>Scene number → (channel → level); channels a scene does not list are at 0 in it.</summary>
        public SortedDictionary<uint, SortedDictionary<uint, byte>> Scenes { get; } = new SortedDictionary<uint, SortedDictionary<uint, byte>>();

        /// <summary>Channel → current level.</summary>
        public SortedDictionary<uint, byte> Levels { get; } = new SortedDictionary<uint, byte>();

        /// <summary>Makes the scene current and outputs its levels; returns the channels whose level changed.</summary>
        public List<uint> SelectScene(uint scene)
        {
            CurrentScene = scene;
            Scenes.TryGetValue(scene, out SortedDictionary<uint, byte> sceneLevels);
            IEnumerable<uint> channels = Levels.Keys.ToList();
            if (sceneLevels != null)
            {
                channels = channels.Union(sceneLevels.Keys).ToList();
            }
            List<uint> changed = new List<uint>();
            foreach (uint channel in channels)
            {
                byte level = 0;
                if (sceneLevels != null)
                {
                    sceneLevels.TryGetValue(channel, out level);
                }
                if (SetLevel(channel, level))
                {
                    changed.Add(channel);
                }
            }
            return changed;
        }

        /// <summary>Sets one level; true when it changed.</summary>
        public bool SetLevel(uint channel, byte level)
        {
            bool known = Levels.TryGetValue(channel, out byte old);
            Levels[channel] = level;
            return !known || old != level;
        }

        public byte GetLevel(uint channel)
        {
            Levels.TryGetValue(channel, out byte level);
            return level;
        }

        /// <summary>Moves every channel up or down by offset, clamped to 0..255; returns the changed channels.</summary>
        public List<uint> RaiseLower(bool raise, int offset)
        {
            List<uint> changed = new List<uint>();
            foreach (uint channel in Levels.Keys.ToList())
            {
                int level = Levels[channel] + (raise ? offset : -offset);
                if (SetLevel(channel, (byte)Math.Clamp(level, 0, 255)))
                {
                    changed.Add(channel);
                }
            }
            return changed;
        }

        /// <summary>Stores the current levels into the current scene.</summary>
        public void SaveLevels()
        {
            Scenes[CurrentScene] = new SortedDictionary<uint, byte>(Levels);
        }

        /// <summary>
        /// Builds the areas from a configuration file: Area Num, its Channel Num, every Scene Num
        /// (in the enclosing Area, or the one its Area attribute names) with its ChannelLevel Num/Level,
        /// and the area's CurrentScene Num; each channel starts at its current scene's level.
        /// </summary>
        public static SortedDictionary<uint, SiteArea> Load(string xml)
        {
            SortedDictionary<uint, SiteArea> areas = new SortedDictionary<uint, SiteArea>();
            XDocument doc = XDocument.Parse(xml);
            foreach (XElement areaElement in doc.Descendants("Area"))
            {
                uint? number = ReadNumber(areaElement, "Num");
                if (number == null)
                {
                    continue;
                }
                SiteArea area = Get(areas, number.Value);
                foreach (XElement channel in areaElement.Descendants("Channel"))
                {
                    uint? channelNumber = ReadNumber(channel, "Num");
                    if (channelNumber != null)
                    {
                        area.Levels[channelNumber.Value] = 0;
                    }
                }
            }
            foreach (XElement sceneElement in doc.Descendants("Scene"))
            {
                XElement enclosingArea = sceneElement.Ancestors("Area").FirstOrDefault();
                uint? areaNumber = ReadNumber(sceneElement, "Area") ?? (enclosingArea != null ? ReadNumber(enclosingArea, "Num") : null);
                uint? sceneNumber = ReadNumber(sceneElement, "Num");
                if (areaNumber == null || sceneNumber == null)
                {
                    continue;
                }
                SiteArea area = Get(areas, areaNumber.Value);
                if (!area.Scenes.TryGetValue(sceneNumber.Value, out SortedDictionary<uint, byte> levels))
                {
                    levels = new SortedDictionary<uint, byte>();
                    area.Scenes[sceneNumber.Value] = levels;
                }
                foreach (XElement channelLevel in sceneElement.Elements("ChannelLevel"))
                {
                    uint? channel = ReadNumber(channelLevel, "Num");
                    uint? level = ReadNumber(channelLevel, "Level");
                    if (channel != null && level != null)
                    {
                        levels[channel.Value] = (byte)Math.Min(level.Value, 255);
                        if (!area.Levels.ContainsKey(channel.Value))
                        {
                            area.Levels[channel.Value] = 0;
                        }
                    }
                }
            }
            foreach (XElement areaElement in doc.Descendants("Area"))
            {
                uint? number = ReadNumber(areaElement, "Num");
                XElement current = areaElement.Elements("CurrentScene").FirstOrDefault();
                uint? scene = current != null ? ReadNumber(current, "Num") : null;
                if (number != null && scene != null)
                {
                    areas[number.Value].CurrentScene = scene.Value;
                }
            }
            foreach (SiteArea area in areas.Values)
            {
                area.SelectScene(area.CurrentScene);
            }
            return areas;
        }

        public static SiteArea Get(SortedDictionary<uint, SiteArea> areas, uint number)
        {
            if (!areas.TryGetValue(number, out SiteArea area))
            {
                area = new SiteArea(number);
                areas[number] = area;
            }
            return area;
        }

        private static uint? ReadNumber(XElement element, string attribute)
        {
            string text = (string)element.Attribute(attribute);
            return uint.TryParse(text, out uint value) ? value : (uint?)null;
        }
    }
}
