using Dalleno.ZalriRia;

// The adapter registry is one static list and WinForms wants one thread at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriRia.Tests
{
    /// <summary>
    /// The start-up Program.Main does before its window opens (the adapters, then the PDF styles,
    /// fonts and image reader), done once per test run; besides TestData's folder and localization.
    /// </summary>
    public static class ProgramSetup
    {
        static ProgramSetup()
        {
            TestData.Init();
            Program.RegisterAdapters();
            Program.SetUpReports();
        }

        public static void Init() { }
    }
}
