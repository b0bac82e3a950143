/*
 * Holds the editable settings of a report over bulk items: groups contain tests, and the CT
 * magnetization test adds a list of graphs. Each constructor stores its arguments and fills any
 * child list. It then subscribes that list's ListChanged to raise a notification under the list's
 * property name. Last, it passes IIsDirtyImpl.On the property names to watch. Setters hand the new
 * value to FieldSet instead of writing the backing field directly.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;

namespace Dalleno.S9aReport
{
	/// <summary>
	/// Base of the report model: change notification and the dirty flag.
	/// </summary>
	public abstract class S9aReportItem : IsDirtyItem
	{
	}

	public class S9aReportGraph : S9aReportItem
	{
		private string name;
		private string axesType;

		public S9aReportGraph(string name, string axesType)
		{
			this.name = name;
			this.axesType = axesType;
			// A property left out of this list is not handed to IIsDirtyImpl; add its name here
			// when adding a property.
			IIsDirtyImpl.On(this, new[] { "Name", "AxesType" });
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public string AxesType
		{
			get
			{
				return this.axesType;
			}
			set
			{
				this.FieldSet(value);
			}
		}
	}

	public class S9aReportTestCtMagnetization: S9aReportTest
	{
		BindingList<S9aReportGraph> graphList = new BindingList<S9aReportGraph>();

		/// <summary>
		/// testComments and name are not passed on, so the base reads them from the COMMENTS and
		/// NAME items of bulk; time stamp and reference are forced on and page break off.
		/// </summary>
		public S9aReportTestCtMagnetization(
			BulkItem bulk,
			bool include = true,
			bool includeSettings = true,
			bool includeResult = true,
			bool includeGraph = false,
			IEnumerable<S9aReportGraph> graphEnumerable = null
		): base(
			bulk: bulk, include: include,
			includeSettings: includeSettings,
			includeResult: includeResult,
			includeGraph: includeGraph,
			includeTimeStamp: true,
			includeReference: true,
			pageBreak: false
		)
		{
			if (graphEnumerable == null)
			{
				graphEnumerable = new S9aReportGraph[0];
			}
			foreach (var item in graphEnumerable)
			{
				graphList.Add(item);
			}
			
			// The Where check reads graphList as it grows, so a name repeated in RESULT gets one
			// graph: with given graphs [B] and RESULT children A, B, A, a single graph A is added.
			// New graphs take the first entry of CtMagnetizationAxesList as axes type.
			foreach (var graphName in bulk["RESULT"]
				.Select(item => item.Name)
				.Where(name => !graphList.Select(graph => graph.Name).Contains(name))
			)
			{
				graphList.Add(new S9aReportGraph(graphName, S9aMeta.CtMagnetizationAxesList.First()));
			}
			
			// Subscribed after filling, so construction raises no GraphList notification.
			graphList.ListChanged += (sender, args) =>
			{
				this.Raise("GraphList"); // Propagate event
			};
			IIsDirtyImpl.On(this, new[] { "GraphList" });
		}

		public IList<S9aReportGraph> GraphList
		{
			get { return graphList; }
		}

	}

	public class S9aReportTest: S9aReportItem
	{
		BulkItem bulk;
		bool include;
		bool includeSettings;
		bool includeResult;
		bool includeGraph;
		bool includeTimeStamp;
		bool includeReference;
		bool pageBreak;
		string comments;
		string name;

		public S9aReportTest(
			BulkItem bulk,
			bool include = true,
			bool includeSettings = false,
			bool includeResult = true,
			bool includeGraph = true,
			string testComments = null,
			string name = null,
			bool includeTimeStamp = true,
			bool includeReference = true,
			bool pageBreak = false
		)
		{
			this.bulk = bulk;
			this.include = include;
			this.includeSettings = includeSettings;
			this.includeResult = includeResult;
			this.includeGraph = includeGraph;
			this.includeTimeStamp = includeTimeStamp;
			this.includeReference = includeReference;
			// Both defaults read Value from children of bulk, which throws BulkInvalidException
			// when that child is a BulkSection.
			this.comments = testComments ?? bulk["COMMENTS"].Value;
			this.name = name ?? bulk["NAME"].Value;
			this.pageBreak = pageBreak;
			IIsDirtyImpl.On(this, new[] { "Include", "IncludeSettings", "IncludeResult", "IncludeGraph", "Comments", "Name", "PageBreak" });
		}

		public BulkItem Bulk
		{
			get { return this.bulk; }
		}

		public bool Include
		{
			get
			{
				return this.include;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool IncludeSettings
		{
			get
			{
				return this.includeSettings;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool IncludeResult
		{
			get
			{
				return this.includeResult;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool IncludeGraph
		{
			get
			{
				return this.includeGraph;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public string Comments
		{
			get
			{
				return this.comments;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool IncludeTimeStamp
		{
			get
			{
				return this.includeTimeStamp;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool IncludeReference
		{
			get
			{
				return this.includeReference;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool PageBreak
		{
			get
			{
				return this.pageBreak;
			}
			set
			{
				this.FieldSet(value);
			}
		}
	}

	public class S9aReportGroup: S9aReportItem
	{
		private string name;
		private bool include;
		readonly BindingList<S9aReportTest> testList = new BindingList<S9aReportTest>();
		/// <summary>
		/// Private auto-property holding the list that GroupData returns; the getter hands out this
		/// instance, so edits to its contents do not pass through the setter.
		/// </summary>
		private List<string> groupData { get; set; }
		private bool pageBreak;
		
		public S9aReportGroup(string name, bool include = true, bool pageBreak = false, IEnumerable<S9aReportTest> testEnumerable = null, List<string> groupData = null)
		{
			if (testEnumerable == null)
			{
				testEnumerable = new S9aReportTest[0];
			}
			if (groupData == null)
			{
				groupData = new List<string>();
			}
			this.groupData = groupData;
			this.name = name;
			this.include = include;
			this.pageBreak = pageBreak;

			foreach (var item in testEnumerable)
			{
				testList.Add(item);
			}
			
			// Added after the loop, so the initial tests raise no TestList notification; later
			// adds, removals and clears of the list do.
			testList.ListChanged += (sender, args) =>
			{
				this.Raise("TestList"); // Propagate event
			};
			IIsDirtyImpl.On(this, new[] { "Name", "Include", "TestList", "GroupData", "PageBreak" });
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool Include
		{
			get
			{
				return this.include;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public bool PageBreak
		{
			get
			{
				return this.pageBreak;
			}
			set
			{
				this.FieldSet(value);
			}
		}

		public IList<S9aReportTest> TestList
		{
			get { return testList; }
		}

		public List<string> GroupData
		{
			get
			{
				return this.groupData;
			}
			set
			{
				this.FieldSet(value);
			}
		}
		
	}
}
