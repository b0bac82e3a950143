/*
 * Holds the settings of a report built over a BulkItem: header and footer visibility and text,
 * logo, metadata lists and an editable list of report groups. The constructor replaces every null
 * list with a default. When no groups are given, it falls back to a single group covering the
 * bulk's TEST sections. It then wires change notifications, so that bulk property changes and
 * group-list changes are raised as Bulk and GroupList. Scalar settings are written through
 * FieldSet, while the six list properties are plain auto-properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Dynamic;
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;

namespace Dalleno.S9aReport
{
    public class S9aReportRoot
        : S9aReportItem
    {
        private string filePath;
        private BulkItem bulk;
        private bool showHeader;
        private bool showHeaderOnAllPages;
        private bool showFooter;
        private bool showFooterOnAllPages;
        private string headerText;
        private bool reverseHeaderLogo;
        private bool mergeMetaInfoWithHeader;
        private bool includeCreated;
        private string logoLocation;
        /// <summary>
        /// Auto-property: assigning a new list runs no notification code in this class, and
        /// in-place edits of the list are not observed here either.
        /// </summary>
        public List<String> HeaderText1 { get; set; }
        public List<String> HeaderText2 { get; set; }
        public List<String> FooterText1 { get; set; }
        public List<String> FooterText2 { get; set; }
        public List<String> ReportMetaData { get; set; }
        public List<String> ReportMetaDataLabels { get; set; }

        /// <summary>
        /// Fixed at 1, the only value the Version setter accepts.
        /// </summary>
        private readonly int version = 1;
        private readonly BindingList<S9aReportGroup>
            groupList = new BindingList<S9aReportGroup>();
        
        /// <summary>
        /// Lists left null get defaults: empty header and metadata lists, and footer lists holding
        /// prettified tested-by and approved-by labels, each paired with a date label. bulk must
        /// not be null, since its PropertyChanged event is subscribed below.
        /// </summary>
        public S9aReportRoot(BulkItem bulk,
            int version = 0,
            IEnumerable<S9aReportGroup> groupEnumerable = null,
            bool rootShowHeader = true,
            bool rootShowHeaderOnAllPages = true,
            bool rootShowFooter = true,
            bool rootShowFooterOnAllPages = true,
            string rootHeaderText = "Dalleno Sweden AB",
            List<String> rootHeaderText1 = null,
            List<String> rootHeaderText2 = null,
            List<String> rootFooterText1 = null,
            List<String> rootFooterText2 = null,
            string rootLogoLocation = "",
            bool rootReverseHeaderLogo = false,
            List<String> rootReportMetaData = null,
            List<String> rootReportMetaDataLabels = null,
            bool mergeMetaInfoWithHead = false,
            bool rootIncludeCreated = true)
        {
            showHeader = rootShowHeader;
            showHeaderOnAllPages = rootShowHeaderOnAllPages;
            showFooter = rootShowFooter;
            showFooterOnAllPages = rootShowFooterOnAllPages;
            headerText = rootHeaderText;
            rootHeaderText1 = rootHeaderText1 ?? new List<String>();
            rootHeaderText2 = rootHeaderText2 ?? new List<String>();
            rootFooterText1 = rootFooterText1 ?? new List<String>() { S9aPrettify.Prettify("TESTED_BY:"), S9aPrettify.Prettify("DATE: ") };
            rootFooterText2 = rootFooterText2 ?? new List<String>() { S9aPrettify.Prettify("APPROVED_BY:"), S9aPrettify.Prettify("DATE: ") };
            rootReportMetaData = rootReportMetaData ?? new List<String>();
            rootReportMetaDataLabels = rootReportMetaDataLabels ?? new List<String>();
            this.ReportMetaData = rootReportMetaData;
            this.ReportMetaDataLabels = rootReportMetaDataLabels;

            this.HeaderText1 = rootHeaderText1;
            this.HeaderText2 = rootHeaderText2;
            this.FooterText1 = rootFooterText1;
            this.FooterText2 = rootFooterText2;
            logoLocation = rootLogoLocation;
            reverseHeaderLogo = rootReverseHeaderLogo;
            this.mergeMetaInfoWithHeader = mergeMetaInfoWithHead;
            this.includeCreated = rootIncludeCreated;
            groupEnumerable = groupEnumerable ?? Enumerable.Empty<S9aReportGroup>();

            // Assigned before the group fallback, which reads it through the Bulk property; moving
            // this later would make Bulk.All run against a null field.
            this.bulk = bulk;
            foreach (var entry in groupEnumerable)
                groupList.Add(entry);
            // The parameter shadows the field here, and 0 means unspecified. Any other value goes
            // through the Version setter, so 1 is accepted and, for example, 2 throws
            // NotSupportedException.
            if (version != 0)
                Version = version;
            // With no groups supplied, one group named by the prettified All_tests is built. It
            // wraps each section returned by Bulk.All("TEST") in an S9aReportTest, giving every
            // test the same fixed flags.
            if (!(groupList.Any()))
                groupList.Add(new S9aReportGroup(S9aPrettify.Prettify("All_tests"), true, false, Bulk.All("TEST").Select(
                    testSection => new S9aReportTest(testSection, true, false, true, true)
                )));
            // Handlers are attached after the initial groups are added, so filling groupList above
            // raises no GroupList change.
            this.bulk.PropertyChanged +=
                (sender, args) => this.Raise("Bulk");
            groupList.ListChanged +=
                (sender, args) => this.Raise("GroupList");
            this.On("Version", "GroupList",
                "ShowHeader", "ShowFooter",
                "ShowHeaderOnAllPages", "ShowFooterOnAllPages",
                "HeaderText",
                "FooterText1", "FooterText2",
                "LogoLocation", "ReverseHeaderLogo",
                "ReportMetaData", "ReportMetaDataLabels"
            );
            
        }

        public BulkItem Bulk
        { get { return bulk; } }

        /// <summary>
        /// Effectively read-only: setting it to anything but 1 throws, and setting 1 does nothing.
        /// </summary>
        public int Version
        {
            get { return version; }

            set { if (value != version) throw new NotSupportedException(); }
        }

        /// <summary>
        /// Exposed as IList but backed by the BindingList, so adds and removes made by callers fire
        /// ListChanged and therefore a GroupList change.
        /// </summary>
        public IList<S9aReportGroup> GroupList
        { get { return groupList; } }

        public bool ShowHeader
        {
            get { return showHeader; }
            set { this.FieldSet(value); }
        }
        public bool ShowFooter
        {
            get { return showFooter; }
            set { this.FieldSet(value); }
        }
        public bool ShowHeaderOnAllPages
        {
            get { return showHeaderOnAllPages; }
            set { this.FieldSet(value); }
        }
        public bool ShowFooterOnAllPages
        {
            get { return showFooterOnAllPages; }
            set { this.FieldSet(value); }
        }
        public string HeaderText
        {
            get { return headerText; }
            set { this.FieldSet(value); }
        }
        public string LogoLocation
        {
            get { return logoLocation; }
            set { this.FieldSet(value); }
        }
        public bool ReverseHeaderLogo
        {
            get { return reverseHeaderLogo; }
            set { this.FieldSet(value); }
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set { this.FieldSet(value); }
        }

        public bool MergeMetaInfoWithHeader
        {
            get { return mergeMetaInfoWithHeader; }
            set { this.FieldSet(value); }
        }

        public bool IncludeCreated
        {
            get { return includeCreated; }
            set { this.FieldSet(value); }
        }

    }
}
