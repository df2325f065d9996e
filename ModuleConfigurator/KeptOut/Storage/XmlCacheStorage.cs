/*
 * Keeps cached parameter values as XML files in a "Caches" folder under the current directory, one
 * file per tag id string. Every public entry point turns the string into the same Guid file name,
 * so AddItem, ReadCache, ClearCache and CheckCacheItems all work on one shared file per key.
 * AddItem merges into an existing file, and ClearCache deletes the file once no items remain. I/O
 * failures are rethrown as UnauthorizedAccessException or FileLoadException carrying a formatted
 * resource message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Properties;

namespace ModuleConfigurator.Storage
{
    /// <summary>
    /// Хранилище кэшированных настроек.
    /// </summary>
    public class XmlCacheStorage : ICacheStorage
    {
        public void AddItem(string tagIdValue, Dictionary<string, IParameter> cacheItem)
        {
            // The name comes from a hash, so the same tag id always maps to the same file.
            var fileName = GetGuidFromString(tagIdValue);
            SaveCacheItems(fileName, cacheItem);
        }

        public Dictionary<string, string> ReadCache(string tagIdValue)
        {
            var fileName = GetGuidFromString(tagIdValue);
            // No existence check is made here, so the file must already exist or StreamReader
            // throws.
            return ReadCacheItems(fileName.ToString());
        }

        public void ClearCache(string tagIdValue, IEnumerable<IParameter> selectedGroup)
        {
            var fileName = GetGuidFromString(tagIdValue);
            var file = Path.GetFullPath("Caches\\") + fileName + ".xml";
            try
            {
                if (File.Exists(file) == true)
                {                   
                    var upDoc = XDocument.Load(file);

                    foreach (IParameter item in selectedGroup)
                    {                       
                        // Only the first element with an ordinally equal tag is removed for each
                        // parameter.
                        var z = upDoc.Descendants("CacheStorageItem").FirstOrDefault(e => string.Equals((string)e.Attribute("tag"), item.Tag, StringComparison.Ordinal));
                        z?.Remove();
                    }

                    // Whether any items remain decides between saving the trimmed document and
                    // deleting the file.
                    if (upDoc.Descendants("CacheStorageItem").Any())
                    {
                        upDoc.Save(file);
                    }
                    else
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access errors stay UnauthorizedAccessException; this catch comes first, so they
                // are not wrapped by the general catch below.
                throw new UnauthorizedAccessException(string.Format(Resources.ErrorNoPermission, fileName, ex.Message));
            }
            catch (Exception ex)
            {
                // Any other failure, including unparsable XML, is reported as FileLoadException.
                throw new FileLoadException(string.Format(Resources.ErrorFileExist, fileName, ex.Message));
            }            
        }

        private void SaveCacheItems(Guid fileName, Dictionary<string, IParameter> parameters)
        {
            // Each parameter becomes one item: the dictionary key is its tag, and its current
            // value is converted to a string according to its base data type.
            var cacheList = parameters.Select(param => new CacheStorageItem
            {
                Tag = param.Key,
                BinaryValue = BytesStringParser.GetStringFromValueByType(param.Value.DataType.BaseType, param.Value.CurrentValue)
            }).ToList();

            var ser = new XmlSerializer(typeof(List<CacheStorageItem>));
            var file = Path.GetFullPath("Caches\\") + fileName + ".xml";

            try
            {
                if (!Directory.Exists(Path.GetFullPath("Caches\\")))
                {
                    Directory.CreateDirectory(Path.GetFullPath("Caches\\"));
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(string.Format(Resources.ErrorNoPermissionDirectory, ex.Message));
            }

            try
            {
                // Merge step: stale entries with a new tag are removed, and the rest are read back
                // and appended after the new items. Example: a file with A=1, B=2 plus a new B=3
                // ends up as B=3, A=1.
                if (File.Exists(file) == true)
                {
                    var upDoc = XDocument.Load(file);

                    foreach (var item in cacheList)
                    {
                        var z = upDoc.Descendants("CacheStorageItem").FirstOrDefault(e => string.Equals((string)e.Attribute("tag"), item.Tag, StringComparison.Ordinal));
                        z?.Remove();
                    }

                    // Saving before deserializing lets the serializer read the trimmed list rather
                    // than the original.
                    upDoc.Save(file);

                    using (var fs = new FileStream(file, FileMode.Open))
                    {
                        var list1 = (List<CacheStorageItem>)ser.Deserialize(fs);
                        cacheList.AddRange(list1);
                    }

                    File.Delete(file);
                }
                // FileMode.Create truncates any file, so the merged list fully replaces earlier
                // content.
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    ser.Serialize(fs, cacheList);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(string.Format(Resources.ErrorNoPermission, fileName, ex.Message));
            }
            catch (Exception ex)
            {
                throw new FileLoadException(string.Format(Resources.ErrorFileExist, fileName, ex.Message));
            }
        }

        private Dictionary<string, string> ReadCacheItems(string fileName)
        {
            var myDictionary = new Dictionary<string, string>();
            var ser = new XmlSerializer(typeof(List<CacheStorageItem>));
            var file = Path.GetFullPath("Caches\\") + fileName + ".xml";            

            using (var sw = new StreamReader(file))
            {
                var list = (List<CacheStorageItem>)ser.Deserialize(sw);
                foreach (var item in list)
                {
                    // If a tag repeats, the later value wins.
                    myDictionary[item.Tag] = item.BinaryValue;
                }
            }

            return myDictionary;
        }

        /// <summary>
        /// Returns true as soon as any cached tag matches a parameter of the group. It returns
        /// false when there is no file or no tag matches.
        /// </summary>
        public static bool CheckCacheItems(string tagIdValue, IParameterGroup selectedGroup)
        {
            var ser = new XmlSerializer(typeof(List<CacheStorageItem>));
            var fileName = GetGuidFromString(tagIdValue);
            var file = Path.GetFullPath("Caches\\") + fileName + ".xml";           

            if (File.Exists(file))
            {
                using (StreamReader sw = new StreamReader(file))
                {
                    var list = (List<CacheStorageItem>)ser.Deserialize(sw);

                    foreach (var item in list)
                    {
                        // Tags are compared with ==, which is ordinal, like the comparisons in the
                        // removal code.
                        var p = selectedGroup.Parameters.FirstOrDefault(p1 => p1.Tag == item.Tag);
                        if (p != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;            
        }        

        private static Guid GetGuidFromString(string tagIdValue)
        {
            using (SHA256 sha = SHA256.Create())
            {
                var input = Encoding.UTF8.GetBytes(tagIdValue);
                var hash = sha.ComputeHash(input);

                // The first 16 of the 32 SHA-256 bytes fill the Guid. Equal strings give equal
                // names, while different strings collide only if these bytes match.
                byte[] newArray = new byte[16];
                Array.Copy(hash, newArray, 16);
                return new Guid(newArray);
            }
        }
    }
}
