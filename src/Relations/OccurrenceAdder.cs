/*
 * Decorates the occurrence relation of the Tool for a handle, software module and flags, so that
 * adding and removing occurrences follow occurrence-specific rules. The constructor accepts one of
 * three argument layouts and supplies defaults for the visible-occurrence relation and delete mode
 * when they are absent. CanAdd allows a drop only where the target range or the follower carries
 * moveable opcodes, or where both sides are inserted and made moveable. Add maps a follower from
 * the visible view onto the full occurrence list, then asks the occurrence-adder generator for one
 * occurrence per entity. Remove hands each object to a separate remove accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.EIF.Dataobject.Definitions.Application;
using torneTec.EIF.Dataobject.Definitions.Opcode;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
	public class OccurrenceAdder : DecoratorRelationAccessor
	{
    private torneTec.EIF.Datahandler.ACM.Tool Tool;
    private IRelationAccessor iRelOccurrencesVisible;
    private IGenerator<IObjectBase> iGenOccurrenceAdder;
    private bool performDelete;

    /// <summary>
    /// The three accepted layouts are (handle, module, flags), (handle, module, visible relation,
    /// flags) and (handle, module, visible relation, delete flag, flags); the index of the matching
    /// layout selects the constructor case.
    /// </summary>
    readonly System.Type[][] ArgumentSchema = { new System.Type[] { typeof(Container), typeof(IObjectBase), typeof(Container) }, new System.Type[] { typeof(Container), typeof(IObjectBase), typeof(IRelationAccessor), typeof(Container) }, new System.Type[] { typeof(Container), typeof(IObjectBase), typeof(IRelationAccessor), typeof(bool), typeof(Container) } };

    /// <summary>
    /// Occurrence adder constructor sets up relations and generators for adding occurrences.
    /// </summary>
    public OccurrenceAdder(System.Collections.IList args)
    {
      int schemaIndex = torneTec.EIF.Tools.ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
      // Layouts without a visible relation or delete flag pass null and false, which InitMembers
      // turns into defaults; an unmatched layout throws NotSupportedException.
      switch (schemaIndex)
      {
        case 0:
          InitMembers((Container)args[0], (IObjectBase)args[1], null, false, (Container)args[2]);
          break;
        case 1:
          InitMembers((Container)args[0], (IObjectBase)args[1], (IRelationAccessor)args[2], false, (Container)args[3]);
          break;
        case 2:
          InitMembers((Container)args[0], (IObjectBase)args[1], (IRelationAccessor)args[2], (bool)args[3], (Container)args[4]);
          break;
        default:
          throw new NotSupportedException();
      }
    }

    void InitMembers(Container Handle, IObjectBase iObjectSWModule, IRelationAccessor iRelOccurrencesVisible, bool performDelete, Container Flags)
    {
      // Every later accessor and generator comes from this Tool, so it must be set before the
      // other members.
      this.Tool = torneTec.EIF.Datahandler.ACM.Tool.GetTool(Handle, iObjectSWModule, Flags);

      this.Decorated = Tool.iRelOccurrence;

      this.iGenOccurrenceAdder = Tool.BaseTool.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_OccurrenceParser_OccurrenceAdder", Tool.Handle, Tool.Flags);

      // Falls back in order: the relation passed in, then one stored on the handle under that
      // name, then one newly obtained from the data aspect.
      this.iRelOccurrencesVisible = iRelOccurrencesVisible ?? Tool.Handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_SWModule_Occurrence")
        ?? Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Occurrence", Tool.Handle);
      this.performDelete = performDelete;
    }

    /**
    * Calculate if a certain list of entities can be added to at a certain position
    */
    /// <summary>
    /// Calculate if a certain list of entities can be added to at a certain position.
    /// </summary>
    public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
      // Queries the visible occurrences through an area accessor given null and follower; the last
      // child it returns for parent is then passed in place of that null to build the same kind of
      // view over all occurrences.
      IRelationAccessor iRelOccurences = Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Tool.Handle, iRelOccurrencesVisible, null, follower, false);

      IObjectBase localparent = iRelOccurences.Children(parent).LastOrDefault();

      IRelationAccessor _iRelOccurenceAll = Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Tool.Handle, Tool.iRelOccurrence, localparent, follower, false);

      IEnumerable<IObjectBase> _occurrence = _iRelOccurenceAll.Children(parent);

      // An opcode flagged user-defined moveable or made moveable on any occurrence in that range
      // allows the add at once.
      foreach (IObjectBase obj in _occurrence)
      {
        foreach (IObjectBase opcode in Tool.iRelOpcode.Children(obj))
        {
          Flags Flags = (Flags)((IDataAccessor<uint>)Tool.BaseTool.iDatFlags).GetValue(opcode);
          if ((Flags & (Flags.UserDefinedMOVEABLE | Flags.MADEMOVEABLE)) != 0)
          {
            return Result.Success;
          }
        }
      }

      // The follower's own opcodes are checked the same way.
      if (null != follower)
      {
        foreach (IObjectBase opcode in Tool.iRelOpcode.Children(follower))
        {
          Flags Flags = (Flags)((IDataAccessor<uint>)Tool.BaseTool.iDatFlags).GetValue(opcode);
          if ((Flags & (Flags.UserDefinedMOVEABLE | Flags.MADEMOVEABLE)) != 0)
          {
            return Result.Success;
          }
        }
      }
      // Last check: the last occurrence in the range and the follower must both carry Inserted and
      // both carry MADEMOVEABLE. For example, if both are Inserted but only one is made moveable,
      // this check fails.
      if (null != follower && _occurrence.Any())
      {
        torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags OccurrenceFlags = (torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags)((IDataAccessor<uint>)Tool.BaseTool.iDatFlags).GetValue(_occurrence.LastOrDefault());
        torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags OccurrenceFlags4Compare = (torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags)((IDataAccessor<uint>)Tool.BaseTool.iDatFlags).GetValue(follower);

        if (((OccurrenceFlags & OccurrenceFlags4Compare & torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags.Inserted) != 0)
              && ((OccurrenceFlags & OccurrenceFlags4Compare & torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags.MADEMOVEABLE) != 0))
        {
          return Result.Success;
        }
      }
      // Reached when no check passes, including every case where follower is null and no opcode in
      // the range is moveable.
      return new Result(false, "Cannot add occurrence because destination does not contain moveable opcodes");
    }

		/// <summary>
		/// Add a list of entities.
		/// </summary>
		/// <param name="eN"></param>
		/// <param name="parent"></param>
		/// <param name="follower"></param>
		/// <returns></returns>
		public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			// The resulting object to be returned
			IResult result = Result.Success;

			// Is a follower defined?
			IObjectBase localfollower = null;

			// Change te localfollower to a valid value.
			if ((null != follower) && !iRelOccurrencesVisible.Children(parent).Contains(follower))
			{
				// The follower is not visible under parent, so this walks the children of an area
				// view over all occurrences from last to first and keeps the first one that is
				// also visible as localfollower.
				IRelationAccessor iRelOccurrencesInvisible = Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Tool.Handle, Tool.iRelOccurrence, null, follower, false);
				IEnumerable<IObjectBase> iHiddenOccsReverse = iRelOccurrencesInvisible.Children(parent).Reverse();
				foreach (IObjectBase obj in iHiddenOccsReverse)
				{
					if (iRelOccurrencesVisible.Children(parent).Contains(obj))
					{
						localfollower = obj;
						break;
					}
				}

				// With no localfollower, the first visible child of this view becomes the
				// follower; otherwise the second child does. With a localfollower and only one
				// child, follower stays null.
				IRelationAccessor iRelOccurrenceVisible = Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Tool.Handle, iRelOccurrencesVisible, localfollower, null, false);

        IList<IObjectBase> visibleChildren = iRelOccurrenceVisible.Children(parent).ToList();
				follower = null;
				if (visibleChildren.Any())
				{
					if (null == localfollower)
					{
						follower = visibleChildren[0];
					}
					else if (1 < visibleChildren.Count)
					{
						follower = visibleChildren[1];
						// Repeatedly replaces follower with the first child of the inverse
						// occurrence relation until it is a direct occurrence of parent; a null
						// ends the walk with follower null.
						IRelationAccessor iRelOccurrenceInverse = Tool.BaseTool.BaseAccess.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_OccurrenceInverse");
						while (!Tool.iRelOccurrence.Children(parent).Contains(follower))
						{
							follower = iRelOccurrenceInverse.Children(follower).FirstOrDefault();
							if (null == follower)
							{
								break;
							}
						}
					}
				}
			}
			else
			{  // parent main level
				// Follower is null or already visible: localfollower becomes the last visible
				// child of this view, and is dropped if it is not a direct occurrence of parent.
				IRelationAccessor iRelOccurrenceVisible = Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Tool.Handle, iRelOccurrencesVisible, null, follower, false);
				localfollower = iRelOccurrenceVisible.Children(parent).LastOrDefault();
				if ((null != localfollower) && !(Tool.iRelOccurrence.Children(parent).Contains(localfollower)))
				{
					localfollower = null;
				}
			}

			// This view over all occurrences, bounded by localfollower and follower, is built once
			// and queried for every entity.
			IRelationAccessor iRelOccurrenceAll = Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Tool.Handle, Tool.iRelOccurrence, localfollower, follower, false);

			foreach (IObjectBase obj in eN)
			{
				// The entity's first opcode-sequence child is passed to the generator.
				IObjectBase nextOpcode = Tool.iRelOpcodeSequence.Children(obj).FirstOrDefault();
				// When the view yields exactly one occurrence and it is SEPARATED or SEPARATEBY,
				// the add needs a follower that has neither flag. Otherwise the result is Error
				// and the loop stops. For example, a single separated occurrence with a null
				// follower gives Error, and nothing is generated for this or any later entity.
				if (1 == iRelOccurrenceAll.Children(parent).Count())
				{
					torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags OccurrenceFlags = (torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags)((IDataAccessor<uint>)Tool.BaseTool.iDatFlags).GetValue(iRelOccurrenceAll.Children(parent).FirstOrDefault());
					if (((OccurrenceFlags & torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags.SEPARATED) != 0) || ((OccurrenceFlags & torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags.SEPARATEBY) != 0))
					{
						if (null == follower)
						{
							result = Result.Error;
							break;
						}

						OccurrenceFlags = (torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags)((IDataAccessor<uint>)Tool.BaseTool.iDatFlags).GetValue(follower);
						if (((OccurrenceFlags & torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags.SEPARATED) != 0) || ((OccurrenceFlags & torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence.Flags.SEPARATEBY) != 0))
						{
							result = Result.Error;
							break;
						}
					}
				}

				// Requests one occurrence for the entity, giving its first opcode, the parent, the
				// view's first occurrence and the follower.
				IEnumerable<IObjectBase> Occurrences = iGenOccurrenceAdder.GenerateMultiple(1, obj, nextOpcode, parent, iRelOccurrenceAll.Children(parent).FirstOrDefault(), follower);

				// An empty generation result marks Error, but unlike the separated case the loop
				// goes on with the next entity.
				if ((null == Occurrences.FirstOrDefault()))
				{
					result = Result.Error;
				}
			}
			return result;
		}

    /// <summary>
    /// Removes a specified object from its parent, performing a logical delete of the Occurrence.
    /// </summary>
    /// <param name="obj">The object to be removed.</param>
    /// <param name="parent">The parent of the object.</param>
    /// <returns>An appropriate result indicating if removal succeeded.</returns>
    public IResult Remove(IObjectBase obj, IObjectBase parent)
    {
      // A remove accessor is built for each call from performDelete and the flags, and the outcome
      // is whatever that accessor reports.
      return Tool.BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_OccurrenceParser_Remove", Tool.Handle, performDelete, Tool.Flags).Remove(obj, parent);
    }

    /// <summary>
    /// <see cref="IRelationAccessor.Remove(IEnumerable{IObjectBase}, IObjectBase)">
    /// IRelationAccessor.Remove</see>
    /// </summary>
    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      // The local variable named Result hides the Result type, so the type is written with its
      // full name here.
      IResult Result = TorneTec.Hbc.Data.Helpers.Misc.Result.Success;
      foreach (IObjectBase obj in eN)
      {
        // Compares by reference against the shared Success instance; a failure on one object does
        // not stop removal of the others.
        if (TorneTec.Hbc.Data.Helpers.Misc.Result.Success != this.Remove(obj, parent))
        {
          Result = TorneTec.Hbc.Data.Helpers.Misc.Result.Error;
        }
      }
      return Result;
    }
  }
}
