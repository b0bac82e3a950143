using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Crypto;
using Dalleno.Bulk;

namespace Dalleno.Helpers.S9a
{
    public static class S9aMeta
    {
        public const string S9aFileDialogFilter = "LANLEDEX 900 tests (*.s9a;*.s9r1)|*.s9a;*.s9r1";
        public const string S9aSaveFileDialogFilter = "LANLEDEX 900 tests (*.s9r1)|*.s9r1";
        public const string S9TFileDialogFilter = "LANLEDEX 900 Template (*.s9t)|*.s9t";

        public static readonly IReadOnlyList<string> ImpedanceModeList = new List<string> {
            "SEQUENCE",
            "PULSE"
        };

        public static readonly IReadOnlyList<string> ImpedanceFaultTypeList = new List<string> {
            "L1E",
            "L2E",
            "L3E",
            "L1L2",
            "L2L3",
            "L3L1",
            "L1L2L3"
        };

        public static readonly IReadOnlyList<string> ImpedanceAxisList = new List<string>() { "Linear" };
        public static readonly IReadOnlyList<string> PreFaultFaultAxisList = new List<string>() { "Linear" };
        public static readonly IReadOnlyList<string> RampAxisList = new List<string>() { "Linear" };
        public static readonly IReadOnlyList<string> CtMagnetizationAxesList = new List<string>() { "Logarithmic" };
        public static readonly IReadOnlyList<string> IDMTAxesList = new List<string>() { "Linear", "Logarithmic" };

        private class CleanInfo
        {
            public Regex ConditionRegex;
            public Func<Match, string> AssertName;
        }

        private static readonly Dictionary<string, List<CleanInfo>> CleanInfoListDict = new Dictionary<string, List<CleanInfo>> {
            {
                "TESTFILE.HEAD",
                new List<CleanInfo> {
                    new CleanInfo {
                        ConditionRegex = new Regex("^" + BulkItem.RegexStringDynamicLabel + "(" + BulkItem.RegexStringDynamicNumber + ")" + "$"),
                        AssertName = match => BulkItem.FormatStringDynamicText + match.Groups[1].Value,
                    },
                }
            },
            {
                "TESTFILE.TEST",
                new List<CleanInfo> {
                    new CleanInfo {
                        ConditionRegex = null,
                        AssertName = _ => "NAME",
                    },
                    new CleanInfo {
                        ConditionRegex = null,
                        AssertName = _ => "COMMENTS",
                    },
                }
            },
        };

        public static void AddIDTexts(this BulkItem bulk)
        {
            for (int i = 1; i < 5; ++i)
            {
                if(bulk["HEAD"].Exists("IDLABEL" + i) && !bulk["HEAD"].Exists("IDTEXT" + i))
                {
                    bulk["HEAD"].Add(new BulkData("IDTEXT" + i, "", true));
                }
            }
        }

        private static string Value(this BulkItem that, params string[] names)
        {
            foreach (var name in names)
            {
                if (!that.Exists(name))
                {
                    return string.Empty;
                }
                that = that[name];
            }
            return that.Value;
        }

        private static string Watermark(BulkItem file)
        {
            var instruments = string.Join("+", file.All("TEST").Select(test => test["INSTRUMENT"].Value).ToArray());
            return Crypto.Crypto.Hash(string.Format("{0}@{1}/{2}",
                file.Value("HEAD", "SERIAL_NO"),
                file.Value("HEAD", "CREATED"),
                instruments));
        }

        #region ManageLicensing
        static byte[] EXPONENT = Convert.FromBase64String("AQAB");
        static byte[] MODULUS = Convert.FromBase64String("tKhZbHzIchpNy6f52jhA84qcrHnv1VVE55HO8ZYtfWidNSJE6N3cvXAPGhSW+VTclxurzlyV0QDYcT42R9cvbOH2BUtZTNc+mm2mSmtKy3oS+tdsudRy+EAp5yI+lGWDsO1/s8H/k8T+BCQJUZl4PHetxKz45+AzOn+S4qA6/BU=");
        private static bool Verify(string data, string signature)
        {
            using (var provider = new RSACryptoServiceProvider())
            {
                provider.ImportParameters(new RSAParameters { Exponent = EXPONENT, Modulus = MODULUS });
                return provider.VerifyData(Encoding.ASCII.GetBytes(data), "SHA1", Convert.FromBase64String(signature));
            }
        }

        public static bool CheckLicensing(this BulkItem file)
        {
            return file.Value("HEAD", "WATERMARK") == Watermark(file)
                && Verify(file.Value("HEAD", "FEATURE_LIST"), file.Value("HEAD", "SIGNED_HASH"))
                && file.Value("HEAD", "FEATURE_LIST").StartsWith(file.Value("HEAD", "SERIAL_NO"))
                && file.Value("HEAD", "FEATURE_LIST").Contains("VIEWER");
        }

        public static void Abrakadabra(BulkItem file)
        {
            if (file["HEAD"].Exists("WATERMARK"))
            {
                file["HEAD"]["WATERMARK"].Value = Watermark(file);
            }
        }
        #endregion

        public static void Clean(this BulkItem item)
        {
            if (item is BulkSection)
            {
                var self = (BulkSection)item;
                List<CleanInfo> cleanInfoList;
                if(CleanInfoListDict.TryGetValue(self.NameFull, out cleanInfoList))
                {
                    foreach (var cleanInfo in cleanInfoList)
                    {
                        Action<string> assert = name =>
                        {
                            if (!self.Exists(name))
                            {
                                self.PropertyChangedSuspend("ItemList", () => {
                                    self.ItemList.Add(new BulkData(name, "", true));
                                });
                            }
                        };
                        if (cleanInfo.ConditionRegex == null)
                        {
                            assert(cleanInfo.AssertName(null));
                        }
                        else
                        {
                            foreach (var bi in self)
                            {
                                var match = cleanInfo.ConditionRegex.Match(bi.Name);
                                if (match.Success)
                                {
                                    assert(cleanInfo.AssertName(match));
                                }
                            }
                        }
                    }
                }
                foreach (var bi in self)
                {
                    Clean(bi);
                }
            }
        }

        public static bool IsSupported(this BulkItem item)
        {
            var section = item as BulkSection;
            return section != null
                && item.Name == "TESTFILE"
                && item.Exists("HEAD")
                && (!item["HEAD"].Exists("VERSION") || (string)item["HEAD"]["VERSION"] == "1");
        }
    }
}
