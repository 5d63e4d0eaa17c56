/*
 * Filters objects as a relation accessor. Children returns the object itself when at least one
 * occurrence reached through the module-to-occurrence relation for the handle has a Name matching
 * the regular expression, and nothing otherwise. The constructor takes the handle and Regex from
 * args and resolves the name accessor and relation before any lookup. Results are cached per
 * object for the accessor's lifetime. TopNodes is always empty, so the accessor only answers for
 * parents it is given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GraphAlgorithms;
using torneTec.EIF.Dataobject.Definitions.Application;
using torneTec.EIF.Dataobject.Definitions.Opcode;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
  public class HasNamedChildrenAccessor : RelationAccessorBase
  {
    Access dataKernel;

    Access dataManagement;
    Container Handle;
    IDataAccessor<string> datName;
    IRelationAccessor relSWModuleToOccurrence;

    Regex regexp;

    /// <summary>
    /// Holds the match result per object so repeated Children calls skip the search; entries are
    /// never removed, so a later rename does not change an answer already cached.
    /// </summary>
    private Dictionary<IObjectBase, bool> cacheFilteredOccurrences = new Dictionary<IObjectBase, bool>();

    public HasNamedChildrenAccessor(Access kernel, Access dataManagement, System.Collections.IList args)
    {
      this.dataKernel = kernel;
      this.dataManagement = dataManagement;

      // The as-casts give null rather than throwing when an argument has another type.
      Handle = args[0] as Container;
      regexp = args[1] as Regex;

      InitMembers();
    }

    private void InitMembers()
    {
      datName = dataManagement.DataAspect.GetDataAccessor<string>("Name");
      relSWModuleToOccurrence = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence", Handle);
    }

    public override IEnumerable<IObjectBase> TopNodes
    {
      get
      {
        return Enumerable.Empty<IObjectBase>();
      }
    }

    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
      bool hasNamedOccurrence;
      if (!cacheFilteredOccurrences.TryGetValue(t, out hasNamedOccurrence))
      {
        IObjectBase namedOccurrence;
        // Searches from t along the occurrence relation for a node whose Name matches the regex;
        // the returned bool is what gets cached.
        hasNamedOccurrence = FindNodes.FindOne<IObjectBase>(
                out namedOccurrence,
                relSWModuleToOccurrence,
                new IObjectBase[] { t },
                o =>
                  regexp.Match(datName.GetValue(o)).Success);
        cacheFilteredOccurrences.Add(t, hasNamedOccurrence);
      }
      // Returns t itself rather than its occurrences, so the result is either a one-element set
      // holding t or empty.
      return hasNamedOccurrence ? new IObjectBase[] { t } : Enumerable.Empty<IObjectBase>();
    }
  }
}
