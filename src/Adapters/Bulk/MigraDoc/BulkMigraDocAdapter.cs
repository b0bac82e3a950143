/*
 * Builds MigraDoc document objects from bulk items. A list of items becomes a table whose columns
 * are the distinct presentation-item names across all items, with one row per item. A single item
 * becomes a two-column labeled layout. Header helpers collect the names and can rename or append
 * columns. Row helpers look up each item's value under every header and put "" where it has none.
 * Register wires the single-item form and the list form (hint "Table") into AdapterResolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.MigraDoc;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers;

using Dalleno.Bulk;

using MD = MigraDocCore.DocumentObjectModel;
using MDT = MigraDocCore.DocumentObjectModel.Tables;

namespace Dalleno.Adapters.Bulk.MigraDoc
{
  /// <summary>
  /// Each constructor pairs a header builder with a row builder. The row builders always recompute
  /// the unrenamed headers, so renames change only the column labels, and values are still looked
  /// up by their original names.
  /// </summary>
  public class BulkItemListTableDocumentObject : StaticTable
  {
    public BulkItemListTableDocumentObject(IList<BulkItem> rowSectionList) : base(StaticTableHeaders(rowSectionList), StaticTableRows(rowSectionList)) { }

    public BulkItemListTableDocumentObject(IList<BulkItem> rowSectionList, string replace, string replaceWith) : base(StaticTableHeaders(rowSectionList, replace, replaceWith), StaticTableRows(rowSectionList)) { }

    public BulkItemListTableDocumentObject(IList<BulkItem> rowSectionList, List<KeyValuePair<string, string>> replace) : base(StaticTableHeaders(rowSectionList, replace), StaticTableRows(rowSectionList)) { }

    public BulkItemListTableDocumentObject(IList<BulkItem> rowSectionList, List<KeyValuePair<string, string>> replace, List<KeyValuePair<string, string>> addUnits) : base(StaticTableHeaders(rowSectionList, replace), StaticGraphCurveReferenceTableRows(rowSectionList, addUnits)) { }

    public BulkItemListTableDocumentObject(IList<BulkItem> rowSectionList, string addColumn, List<string> addValues) : base(StaticTableHeaders(rowSectionList, addColumn), StaticTableRows(rowSectionList, addValues)) { }

    /// <summary>
    /// Distinct keeps the first-seen order, so items named [A,B] and [B,C] give the headers A, B,
    /// C.
    /// </summary>
    static IEnumerable<string> StaticTableHeaders(IList<BulkItem> rowSectionList)
    {
      return rowSectionList.SelectMany(
        rowSection => rowSection.PresentationItems().Select(
          item => item.Name().Value))
      .Distinct();
    }
    /// <summary>
    /// Only exact matches are renamed, and since the headers are already distinct, at most one
    /// entry changes. If replace is absent, the list is unchanged.
    /// </summary>
    static IEnumerable<string> StaticTableHeaders(IList<BulkItem> rowSectionList, string replace, string replaceWith)
    {
      var headerList = rowSectionList.SelectMany(
        rowSection => rowSection.PresentationItems().Select(
          item => item.Name().Value))
      .Distinct()
      .ToList();

      for (int i = 0; i < headerList.Count(); i++)
      {
        if (headerList[i] == replace)
        {
          headerList[i] = replaceWith;
        }
      }

      return headerList;

    }

    /// <summary>
    /// Pairs are applied in table order, so a later pair can rename what an earlier one produced:
    /// A→B followed by B→C turns A into C.
    /// </summary>
    static IEnumerable<string> StaticTableHeaders(IList<BulkItem> rowSectionList, List<KeyValuePair<string, string>> replaceTable)
    {
      var headerList = rowSectionList.SelectMany(
        rowSection => rowSection.PresentationItems().Select(
          item => item.Name().Value))
      .Distinct()
      .ToList();

      foreach (var replaceMe in replaceTable)
      {
        for (int i = 0; i < headerList.Count(); i++)
        {
          if (headerList[i] == replaceMe.Key)
          {
            headerList[i] = replaceMe.Value;
          }
        }
      }


      return headerList;
    }

    /// <summary>
    /// Appends one extra column at the end, to match the row builder that appends one value per
    /// row.
    /// </summary>
    static IEnumerable<string> StaticTableHeaders(IList<BulkItem> rowSectionList, string addColumn)
    {
      var headerList = rowSectionList.SelectMany(
        rowSection => rowSection.PresentationItems().Select(
          item => item.Name().Value))
      .Distinct()
      .ToList();

      headerList.Add(addColumn);

      return headerList;
    }

    /// <summary>
    /// Renames as the table overload does, then appends the given column names after all the
    /// derived headers.
    /// </summary>
    static IEnumerable<string> StaticTableHeaders(IList<BulkItem> rowSectionList, List<KeyValuePair<string, string>> replaceTable, List<string> addColumns)
    {
      var headerList = rowSectionList.SelectMany(
        rowSection => rowSection.PresentationItems().Select(
          item => item.Name().Value))
      .Distinct()
      .ToList();

      foreach (var replaceMe in replaceTable)
      {
        for (int i = 0; i < headerList.Count(); i++)
        {
          if (headerList[i] == replaceMe.Key)
          {
            headerList[i] = replaceMe.Value;
          }
        }
      }

      headerList.AddRange(addColumns);

      return headerList;
    }


    /// <summary>
    /// Each row has one cell per header, holding the value of the item's presentation item with
    /// that name. With headers A,B,C and an item holding only B=2, the row is "", "2", "".
    /// SingleOrDefault throws if an item has two presentation items with the same name.
    /// </summary>
    static IEnumerable<IEnumerable<string>> StaticTableRows(IList<BulkItem> rowSectionList)
    {
      return rowSectionList.Select(
        rowSection =>
        {
          return StaticTableHeaders(rowSectionList).Select(
            header => rowSection.PresentationItems()
              .Where(item => item.Name().Value == header)
              .Select(item => item.Value().Value)
              .SingleOrDefault()
              ?? ""
          );
        }
      );
    }

    /// <summary>
    /// Builds rows for reference curves. Cell n gets the unit from addUnits[n], matched by column
    /// position, so addUnits needs at least as many entries as there are columns. Entry 0 is never
    /// read.
    /// </summary>
    static IEnumerable<IEnumerable<string>> StaticGraphCurveReferenceTableRows(IList<BulkItem> rowSectionList, List<KeyValuePair<string, string>> addUnits)
    {

      var referencecurveListIENum = rowSectionList.Select(
        rowSection =>
        {
          return StaticTableHeaders(rowSectionList).Select(
            header => rowSection.PresentationItems()
              .Where(item => item.Name().Value == header)
              .Select(item => item.Value().Value)
              .SingleOrDefault()
              ?? ""
          );
        }
      ).ToList();

      var referencecurveList = new List<List<string>>();
      foreach (var referencecurveIENum in referencecurveListIENum)
      {
        var referencecurveListToAdd = referencecurveIENum.ToList();

        for (int n = 1; n < referencecurveListToAdd.Count(); n++)
        {

          // "V", "A" and "Hz" become a space plus a prettified unit label, so "5" with "V" becomes
          // "5 " followed by the prettified UNIT_U. Any other value is appended as it is, with no
          // space.
          referencecurveListToAdd[n] += addUnits[n].Value == "V" ? " " + "UNIT_U".Prettify() :
                                        addUnits[n].Value == "A" ? " " + "UNIT_I".Prettify() :
                                        addUnits[n].Value == "Hz" ? " " + "UNIT_FREQUENCY".Prettify() :
                                        addUnits[n].Value;
        }

        // The first cell must be exactly a ReferenceCurveType name, or Enum.Parse throws. The unit
        // loop starts at 1, which leaves this cell parseable.
        var curveType = (ReferenceCurveType)Enum.Parse(typeof(ReferenceCurveType), referencecurveListToAdd[0]);
        // Definite-time curves show "---" in column 2, and all other curves show it in column 3.
        // Every row therefore needs at least four columns.
        if (curveType == ReferenceCurveType.Definite_Time ||
            curveType == ReferenceCurveType.Definite_Time_Under ||
            curveType == ReferenceCurveType.Definite_Time_Over)
        {
          referencecurveListToAdd[2] = "---";
        }
        else
        {
          referencecurveListToAdd[3] = "---";
        }

        referencecurveList.Add(referencecurveListToAdd);
      }

      return referencecurveList;
    }


    /// <summary>
    /// Like the plain rows, plus one trailing value per row taken from addValues by row index.
    /// addValues must have at least as many entries as there are rows.
    /// </summary>
    static IEnumerable<IEnumerable<string>> StaticTableRows(IList<BulkItem> rowSectionList, List<string> addValues)
    {
      var valueListIEnum = rowSectionList.Select(
          rowSection =>
          {
            return StaticTableHeaders(rowSectionList).Select(
              header => rowSection.PresentationItems()
                .Where(item => item.Name().Value == header)
                .Select(item => item.Value().Value)
                .SingleOrDefault()
                ?? ""
            );
          }
      ).ToList();

      var valueList = new List<List<string>>();

      for (int i = 0; i < rowSectionList.Count(); i++)
      {
        // The row is turned into a list so the extra value can be appended to it.
        valueList.Add(valueListIEnum.ToList()[i].ToList());
        valueList.Last().Add(addValues[i]);
      }

      return valueList;

    }
  }

  public class BulkItemDocumentObject : SlimLayoutTable
  {
    public BulkItemDocumentObject(BulkItem item, bool showLabel = true)
    {
      this.ColumnCount(2);
      Fill(this, item, showLabel);
    }

    /// <summary>
    /// Dispatches on the runtime type. BulkData becomes label/value cells, and BulkSection becomes
    /// a heading plus a nested table of its data.
    /// </summary>
    public static IList<MD.DocumentObject> Fill(MDT.Table layoutTable, BulkItem item, bool showLabel = true) => SwitchType<IList<MD.DocumentObject>>.On(item)
      .Case((BulkData subData) =>
      {
        // Both patterns capture the trailing number in group 1. That number links a dynamic label
        // to its dynamic text sibling.
        var dynamicLabelRegex = new Regex("^" + BulkItem.RegexStringDynamicLabel + "(" + BulkItem.RegexStringDynamicNumber + ")$");
        var dynamicTextRegex = new Regex("^" + BulkItem.RegexStringDynamicText + "(" + BulkItem.RegexStringDynamicNumber + ")$");

        var isDynamic = false;
        // Dynamic names are checked only on items that have a parent. A dynamic text item yields
        // nothing, because its text is shown as the value of the label item with the same number.
        if (item.Parent != null)
        {
          if (dynamicLabelRegex.IsMatch(item.Name))
            isDynamic = true;
          if (dynamicTextRegex.IsMatch(item.Name))
            return new List<MD.DocumentObject>();
        }

        // For a dynamic item, the label is the item itself cast to string and the value comes from
        // the sibling text item. A null label is passed when showLabel is false.
        return LabeledValueDocumentObject.Fill(layoutTable
          , showLabel
            ? isDynamic
              ? (string)item
              : (string)item.Name()
            : null
          , isDynamic
            ? (string)item.Parent[BulkItem.FormatStringDynamicText + dynamicLabelRegex.Match(item.Name).Groups[1].Value]
            : (string)item.Value()
          );
      })
      .Case((BulkSection subSection) =>
      {
        var dataList = new List<MD.DocumentObject>();

        // The section's full name is rendered as a heading at 1.5 times the font size.
        if (showLabel)
          dataList.AddRange(
            LabeledValueDocumentObject.Fill(layoutTable, null, item.NameFull).Cast<MD.Paragraph>()
              .Select(paragraph => paragraph.FontSizeMult(1.5)));


        // Only the direct BulkData children go into a nested two-column table, placed in the first
        // cell of a new row. Child sections are not descended into here.
        if (item.OfType<BulkData>().Any())
        {
          var layoutTableSub = (new SlimLayoutTable())
            .ColumnCount(2);
          layoutTable.AddRow().Cells[0].Elements.Add(layoutTableSub);

          foreach (var data in item.OfType<BulkData>())
            dataList.AddRange(LabeledValueDocumentObject.Fill(layoutTableSub, data.Name, data.Value));
        }

        return dataList;
      })
      .Default();
  }

  public static class BulkMigraDocAdapter
  {
    public static void Register()
    {
      // Single items are registered with no hints, and lists are registered under "Table".
      AdapterResolver.Register<BulkItem, MD.DocumentObject>((item) => new BulkItemDocumentObject(item), null);
      AdapterResolver.Register<IList<BulkItem>, MD.DocumentObject>((itemList) => new BulkItemListTableDocumentObject(itemList), new[] { "Table" });
    }
  }

}
