using System;
using System.Collections.Generic;
using System.Linq;
using Dalleno.Helpers.CSharp;

namespace Dalleno.Adapters
{
    public static class AdapterResolver
    {
        /// <summary>
        /// This describes an adapter. It takes an InType and an OutType and has a hint list.
        /// When an adapter needs to be resolved, all of the hints are used.
        /// </summary>
        private class AdapterInfo
        {
            /// <summary>
            /// An adapter can be used when InType is assignable from the current type in a chain,
            /// and the chain continues from OutType.
            /// </summary>
            public Type InType;
            public Type OutType;
            public IList<string> HintList;
            /// <summary>
            /// Receives the value produced so far as object, casts it to the registered input type,
            /// and also gets the requested hints left over after the chain's matching prefix.
            /// </summary>
            public Func<object, IList<string>, object> Creator;
        }
        private static List<AdapterInfo> infoList = new List<AdapterInfo>();

        /// <summary>
        /// This registers an adapter. It takes an InType and an OutType and has a hint list.
        /// When an adapter needs to be resolved, all of the hints are used.
        /// </summary>
        public static void Register<TIn, TOut>(Func<TIn, IList<string>, TOut> creator, IList<string> registerHintList = null)
        {
            // A missing hint list becomes empty, so the hint comparisons in Resolve treat every
            // adapter alike.
            if (registerHintList == null) { registerHintList = new string[0]; }
            infoList.Add(new AdapterInfo
            {
                InType = typeof(TIn),
                OutType = typeof(TOut),
                HintList = registerHintList,
                Creator = (obj, extraHintList) => creator((TIn)obj, extraHintList),
            });
        }
        /// <summary>
        /// Overload for creators that take no hints; the leftover requested hints passed at resolve
        /// time are dropped.
        /// </summary>
        public static void Register<TIn, TOut>(Func<TIn, TOut> creator, IList<string> registerHintList = null)
        {
            Register<TIn, TOut>((obj, extraHintList) => creator(obj), registerHintList);
        }

        /// <summary>
        /// This resolves an adapter from an instance of resolveInObj.GetType() to resolveOutType with the resolveHintList.
        /// </summary>
        public static object Resolve(Type resolveOutType, object resolveInObj, IList<string> resolveHintList)
        {
            // resolveInObj must not be null, as GetType is called on it below.
            if (resolveHintList == null) { resolveHintList = new string[0]; }
            var resolveInType = resolveInObj.GetType();
            // A chain's hints are all the hints of its adapters, joined in chain order.
            Func<List<AdapterInfo>, List<string>> foundHintList = (infoList) => infoList.SelectMany(info => info.HintList).ToList();
            // Common prefix of the requested hints and the chain's hints: for requested ["a","b"]
            // and chain hints ["a","c"] it is ["a"].
            Func<List<AdapterInfo>, List<string>> matchHintList = (infoList) => resolveHintList.Zip(foundHintList(infoList), (resolveHint, foundHint) => new { resolveHint = resolveHint, equal = resolveHint == foundHint }).TakeWhile(equalHint => equalHint.equal).Select(equalHint => equalHint.resolveHint).ToList();
            // Requested hints after that prefix, ["b"] in the example; this is the list every
            // Creator in the chain receives.
            Func<List<AdapterInfo>, List<string>> extraResolveHintList = (infoList) => resolveHintList.SkipWhile((resolveHint, index) => index < foundHintList(infoList).Count() && resolveHint == foundHintList(infoList)[index]).ToList();
            // Chain hints after the prefix, ["c"] in the example.
            Func<List<AdapterInfo>, List<string>> extraFoundHintList = (infoList) => foundHintList(infoList).SkipWhile((foundHint, index) => index < resolveHintList.Count() && foundHint == resolveHintList[index]).ToList();
            // Pairs each type fed into a step (the input type, then each OutType) with the type
            // that step consumes (each InType, then the target), and sums DepthOfInheritance over
            // those pairs. An empty chain gives one pair: input type to target.
            Func<List<AdapterInfo>, int> depthOfInheritance = (infoList) => (new[] { resolveInType }.Concat(infoList.Select(info => info.OutType))).Zip((infoList.Select(info => info.InType).Concat(new[] { resolveOutType })), (outType, inType) => outType.DepthOfInheritance(inType)).Sum();
            List<List<AdapterInfo>> infoListList = new List<List<AdapterInfo>>();
            Action<Type, List<AdapterInfo>> find = null;
            // Depth-first search that ends a path at the first type assignable to the target, so a
            // chain never continues past it. An adapter already in the path is skipped, which
            // stops cycles. If the input's own type already fits, the empty chain is the only one
            // found.
            find = (type, infoList) =>
            {
                if (resolveOutType.IsAssignableFrom(type))
                {
                    infoListList.Add(infoList);
                    return;
                }
                foreach (var info in AdapterResolver.infoList.Where(info => info.InType.IsAssignableFrom(type) && !infoList.Contains(info)))
                {
                    // Each branch gets its own copy of the path, so sibling branches do not share
                    // adapters.
                    find(info.OutType, infoList.Concat(new[] { info }).ToList());
                }
            };
            find(resolveInType, new List<AdapterInfo>());
            // Ranking: most matched hints first, then fewest unmatched chain hints, then fewest
            // leftover requested hints, then shortest chain, then smallest inheritance sum. ToList
            // fixes this order before any creator runs.
            foreach (var infoList in infoListList.OrderByDescending(infoList => matchHintList(infoList).Count()).ThenBy(infoList => extraFoundHintList(infoList).Count()).ThenBy(infoList => extraResolveHintList(infoList).Count()).ThenBy(infoList => infoList.Count()).ThenBy(infoList => depthOfInheritance(infoList)).ToList())
            {
                // A creator throwing NotImplementedException rejects this chain and the next
                // ranked one is tried; any other exception leaves Resolve.
                try
                {
                    object accum = resolveInObj;
                    foreach (var info in infoList)
                    {
                        // Every step receives the same leftover requested hints; an empty chain
                        // returns the input object unchanged.
                        accum = info.Creator(accum, extraResolveHintList(infoList));
                    }
                    return accum;
                }
                catch (NotImplementedException) { }
            }
            // Reached when no chain exists or every chain was rejected.
            throw new NotSupportedException("Could not find adapter from "+resolveInType.FullName+" to "+resolveOutType.FullName+" with hint list [" + String.Join(", ", resolveHintList.Select(hint => "\"" + hint + "\"")) + "]");
        }
        public static TOut Resolve<TOut>(object resolveInObj, IList<string> resolveHintList = null)
        {
            return (TOut)Resolve(typeof(TOut), resolveInObj, resolveHintList);
        }

        /// <summary>
        /// Produces one node per registered type, nested in one cluster per namespace segment. It
        /// adds dashed edges for assignability between those types and red edges labelled with
        /// hints for each adapter.
        /// </summary>
        public static string ToDotString()
        {
            var containerTypes = new Type[] { typeof(IEnumerable<>), typeof(IList<>) };
            Func<Type, IList<Type>> getEffectiveTypes = null;
            // Unwraps IEnumerable<> and IList<> layers, innermost type first:
            // IList<IEnumerable<Foo>> gives [Foo, IEnumerable<>, IList<>]. Any other type, generic
            // or not, is returned alone.
            getEffectiveTypes = (type) =>
            {
                if (type.IsGenericType && containerTypes.Contains(type.GetGenericTypeDefinition()))
                {
                    return getEffectiveTypes(type.GetGenericArguments().Single()).Concat(new[] { type.GetGenericTypeDefinition() }).ToList();
                }
                else
                {
                    return new[] { type };
                }
            };
            // Rebuilds a name from that list, cutting each container name at its backtick: "Foo",
            // then "IEnumerable<Foo>", then "IList<IEnumerable<Foo>>".
            Func<Type, Func<Type, string>, string> getEffectiveRepresentation = (type, selector) => getEffectiveTypes(type).Skip(1).Aggregate(selector(getEffectiveTypes(type).First()), (genericArguments, genericType) => selector(genericType).Substring(0, selector(genericType).IndexOf("`")) + "<" + genericArguments + ">");
            Func<Type, string> typeToString            = (type) => getEffectiveRepresentation(type, (genericType) => genericType.Name);
            // Full names serve as node ids and short names as the visible labels.
            Func<Type, string> typeToFullString        = (type) => getEffectiveRepresentation(type, (genericType) => genericType.ToString());
            var infoList                               = AdapterResolver.infoList.OrderBy(info => info.InType.FullName).ToList();
            // Each type appears once, even when several adapters use it.
            var typeList                               = AdapterResolver.infoList.SelectMany(info => new[] { info.InType, info.OutType }).Distinct().OrderBy(type => type.FullName).ToList();


            var output = new System.Text.StringBuilder();
            Action<int, string> outLine = (indentLevel, str) => output.AppendLine(("".PadLeft(4 * indentLevel) + str));
            outLine(0, "digraph");
            outLine(0, "{");
            outLine(1, "rankdir=LR");
            outLine(1, "ranksep=3");
            outLine(1, "nodesep=0.8");
            outLine(1, "newrank=true");
            outLine(1, "concentrate=true");
            outLine(0, "");
            foreach (var type in typeList)
            {
                // Opens one nested cluster per segment of the innermost type's namespace, so A.B
                // gives cluster_A around cluster_B; the closing line below writes one brace per
                // segment.
                outLine(1, String.Join(" ", getEffectiveTypes(type).First().Namespace.Split('.').Select(name => "subgraph cluster_" + name + " {label=\"" + name + "\" color=blue fontcolor=blue")));
                outLine(2, "\"" + typeToFullString(type) + "\" [label=\"" + typeToString(type) + "\"]");
                outLine(1, String.Join(" ", getEffectiveTypes(type).First().Namespace.Split('.').Select(name => "}")));
            }
            outLine(0, "");
            foreach (var fromType in typeList)
            {
                foreach (var toType in typeList)
                {
                    // Skips self edges and edges whose target is an IEnumerable<> or IList<> type.
                    if (fromType != toType && toType.IsAssignableFrom(fromType) && !containerTypes.Contains(getEffectiveTypes(toType).Last()))
                    {
                        outLine(1, "\"" + typeToFullString(fromType) + "\" -> \"" + typeToFullString(toType) + "\" [style=dashed]");
                    }
                }
            }
            outLine(0, "");
            foreach (var info in infoList)
            {
                // Hints are wrapped in escaped quotes because they sit inside the quoted xlabel.
                outLine(1, "\"" + typeToFullString(info.InType) + "\" -> \"" + typeToFullString(info.OutType) + "\" [fontcolor=red xlabel=\"" + String.Join(", ", info.HintList.Select(hint => "\\\"" + hint + "\\\"")) + "\"]");
            }
            outLine(0, "}");

            return output.ToString();
        }
    }
}
