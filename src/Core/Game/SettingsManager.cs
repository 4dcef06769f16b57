using System;
using System.Collections.Generic;
using System.IO;

namespace GalsaNia.BW.Game.Core.Game
{
    /// <summary>
    /// Keeps the registered settings and values read from settings.txt, one name;selection pair per
    /// line. Values read before a setting is registered are applied when it is registered.
    /// </summary>
    public class SettingsManager
    {
        #region private fields
        private Config _config;
        private List<ISetting> _settings = new List<ISetting>();
        private Dictionary<string, string> _storedValues = new Dictionary<string, string>();
        #endregion private fields

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cfg"></param>
        public SettingsManager(Config cfg)
        {
            _config = cfg;

            // Runs before any setting is registered, so Find finds nothing here and all values go
            // only into _storedValues.
            Load();
        }

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="setting">设置的ISetting类</param>
        private void Register(ISetting setting)
        {
            // A stored value overrides the default given to the Init method.
            if (_storedValues.ContainsKey(setting.Name))
            {
                setting.Selection = _storedValues[setting.Name];
            }
            _settings.Add(setting);
        }

        /// <summary>
        /// 是否有保存的值
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>bool</returns>
        public bool HasStoredValue(string name)
        {
            return _storedValues.ContainsKey(name);
        }

        /// <summary>
        /// 设置，寻找名称为Name的Setting
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Setting</returns>
        private ISetting Find(string name)
        {
            return _settings.Find(s => s.Name == name);
        }

        /// <summary>
        /// 获取名称为Name的ListSetting
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>ListSetting</returns>
        public ListSetting GetList(string name)
        {
            return Find(name) as ListSetting;
        }

        /// <summary>
        /// ListSetting初始化
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="category">Category</param>
        /// <param name="values">值</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        public ListSetting InitList(string name, string category, IList<string> values, string defaultValue)
        {
            // Init is idempotent by name. A second call returns the existing setting and ignores
            // the new defaults. If the kind or type parameter differs, the cast yields null.
            var setting = Find(name);
            if (setting != null)
            {
                return setting as ListSetting;
            }
            var newSetting = new ListSetting(name, category, values);
            newSetting.Value = defaultValue;
            Register(newSetting);
            return newSetting;
        }

        /// <summary>
        /// 获取EnumSetting
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>EnumSetting</returns>
        public EnumSetting<T> GetEnum<T>(string name)
        {
            return Find(name) as EnumSetting<T>;
        }

        /// <summary>
        /// EnumSetting初始化
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="category">Category</param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public EnumSetting<T> InitEnum<T>(string name, string category, T defaultValue)
        {
            var setting = Find(name);
            if (setting != null)
            {
                return setting as EnumSetting<T>;
            }
            var newSetting = new EnumSetting<T>(name, category);
            newSetting.Value = defaultValue;
            Register(newSetting);
            return newSetting;
        }
        
        /// <summary>
        /// 获取BooleanSetting
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>BooleanSetting</returns>
        public BooleanSetting GetBool(string name)
        {
            return Find(name) as BooleanSetting;
        }

        /// <summary>
        /// BooleanSetting初始化
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="category">Category</param>
        /// <param name="defaultValue">DefaultValue</param>
        /// <returns>BooleanSetting</returns>
        public BooleanSetting InitBool(string name, string category, bool defaultValue = true)
        {
            var setting = Find(name);
            if (setting != null)
            {
                return setting as BooleanSetting;
            }
            var newSetting = new BooleanSetting(name, category);
            newSetting.Value = defaultValue;
            Register(newSetting);
            return newSetting;
        }
        
        /// <summary>
        /// 获取所有设置的枚举
        /// </summary>
        /// <returns>枚举</returns>
        public IEnumerator<ISetting> GetEnumerator()
        {
            return _settings.GetEnumerator();
        }


        /// <summary>
        /// 加载设置
        /// </summary>
        public void Load()
        {
            var filepath = Path.Combine(_config.AppLocalDataPath, "settings.txt");

            if (File.Exists(filepath))
            {
                var stream = new StreamReader(filepath);

                while (!stream.EndOfStream)
                {
                    var line = stream.ReadLine();
                    // Splits at the first semicolon, so a value may itself contain semicolons. For
                    // example, "volume;0.5" gives key "volume" and value "0.5". A line with no
                    // semicolon makes IndexOf return -1 and is skipped.
                    var index = line.IndexOf(';');
                    if (index < 0)
                    {
                        continue;
                    }
                    var key = line.Substring(0, index);
                    var value = line.Substring(index + 1);

                    var setting = Find(key);
                    if (setting != null)
                    {
                        setting.Selection = value;
                    }

                    // Stored even when the setting exists, so a later Init for the same name also
                    // picks the value up.
                    _storedValues[key] = value;


                }
                stream.Close();
            }
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        public void Save()
        {
            var dirPath = _config.AppLocalDataPath;
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            var filepath =
                Path.Combine(dirPath, "settings.txt");

            // Overwrites the whole file. Values loaded for names not registered in this session
            // are not written back.
            var stream = new StreamWriter(filepath);

            foreach (var setting in _settings)
            {

                stream.Write(setting.Name);
                stream.Write(";");
                // A selection containing a newline would split into extra lines and break Load.
                stream.WriteLine(setting.Selection);
            }
            stream.Close();
        }
    }
}
