using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.WindowsForms
{
    /// <summary>
    /// Associates the program's file types with this program in the user's registry (under Mono,
    /// the registry Mono keeps for the user).
    /// </summary>
    public static class FileAssociations
    {
        public static readonly FileAssociation[] Associations =
        {
            new FileAssociation { Extension = ".s9a", ProgId = "ZalriRia.s9a", FileTypeDescription = "LANLEDEX 900 test" },
            new FileAssociation { Extension = ".s9r1", ProgId = "ZalriRia.s9r1", FileTypeDescription = "LANLEDEX 900 test" },
        };

        /// <summary>
        /// Sets each association that is missing or names another program; returns whether any
        /// was set.
        /// </summary>
        public static bool EnsureAssociationsSet()
        {
            var executableFilePath = Assembly.GetEntryAssembly().Location;
            return Associations.Select(association =>
            {
                association.ExecutableFilePath = executableFilePath;
                return SetAssociation(association);
            }).ToList().Any(set => set);
        }

        private static bool SetAssociation(FileAssociation association)
        {
            var command = "\"" + association.ExecutableFilePath + "\" \"%1\"";
            return SetKeyDefaultValue(@"Software\Classes\" + association.Extension, association.ProgId)
                | SetKeyDefaultValue(@"Software\Classes\" + association.ProgId, association.FileTypeDescription)
                | SetKeyDefaultValue(@"Software\Classes\" + association.ProgId + @"\shell\open\command", command);
        }

        private static bool SetKeyDefaultValue(string keyPath, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                if (key.GetValue(null) as string == value) return false;
                key.SetValue(null, value);
                return true;
            }
        }
    }
}
