/*
 * Loads and saves the current player profile as a single file, "profile" plus the extension,
 * inside ProfilesPath. Files are read and written through ResourceManager serializers whose root
 * is named "battleworldsdata". ProfilesPath must be set before either call. LoadProfile always
 * starts from a fresh profile and fills it from the file when present. Otherwise it writes that
 * fresh profile out, so a file exists afterwards.
 */
using System.IO;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Profiles
{
    public class ProfileManager
    {
        public string ProfilesPath { get; set; }
        private ResourceManager Resources;
        private string _profileFileExtension = ".bwp";

        public ProfileManager(ResourceManager Resources)
        {
            this.Resources = Resources;
        }


        public PlayerProfile CurrentProfile { get; set; }

        public void LoadProfile()
        {
            var path = Path.Combine(ProfilesPath, "profile" + _profileFileExtension);
            // Created before the file check so that, when no file exists, SaveProfile writes this
            // default profile.
            CurrentProfile = new PlayerProfile();

            if (File.Exists(path))
            {
                var filecontent = Resources.GetFileAsSerializer(path, "battleworldsdata");
                CurrentProfile.Load(filecontent.GetChildNode("profile"));
            }
            else
            {
                SaveProfile();
            }
        }

        public void SaveProfile()
        {
            // Does nothing when no profile has been loaded or assigned.
            if (CurrentProfile != null)
            {
                var path = Path.Combine(ProfilesPath, "profile" + _profileFileExtension);
                IGraphSerializer serializer = Resources.GetSerializer("battleworldsdata");
                IGraphSerializer profileNode = serializer.CreateChildNode("profile");
                CurrentProfile.Save(profileNode);
                string basedir = ProfilesPath;
                // Creates the folder on demand so writing works on a first run.
                // Directory.CreateDirectory also creates missing parent folders.
                if (!Directory.Exists(basedir))
                {
                    Directory.CreateDirectory(basedir);
                }
                Resources.WriteFileContents(path, serializer.GetAsString());
            }
        }
        
    }

}
