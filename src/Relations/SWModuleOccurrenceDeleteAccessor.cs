namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using TorneTec.Hbc.Data;
  using TorneTec.Hbc.Data.Helpers.Misc;
  using TorneTec.Hbc.Data.Helpers.RelationAccessor;
  
  using torneTec.EIF.Tools;
  using torneTec.EIF.Messages.Definitions;
  using torneTec.EIF.Messages.Definitions.Interfaces;
  using torneTec.EIF.Datahandler.Dalmerex.ACM.Properties;

  
  /// <summary>
  /// Relation accessor for the SW module occurrences of one Container, where removing an element
  /// marks it as deleted.
  /// </summary>
  public class SWModuleOccurrenceDeleteAccessor : DecoratorRelationAccessor
  {
    private Access dataKernel;
    private Access dataManagement;

    private Container Handle;

    // Data accessors
    private IDataAccessor<bool>    datIsDeleted;

    readonly Type[][] ArgumentSchema = new Type[][] 
    {
      new Type[] 
      { 
        typeof(Container) // Experiment data object
      },
    };
    
    /// <summary>
    /// Constructs the accessor with the specified arguments.
    /// </summary>
    /// <param name="args">A list of optional constructor arguments.</param>
    /// <param name="kernel">The kernel access.</param>
    /// <param name="dataManagement">The management model access.</param>
    public SWModuleOccurrenceDeleteAccessor(Access kernel, Access dataManagement, IList args)
      : base()
    {
      this.dataKernel = kernel;
      this.dataManagement = dataManagement;

      // Index 0 means args matches the single-Container schema; any other argument shape throws
      // NotSupportedException below.
      int schema = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);

      switch (schema)
      {
        case 0:
          Handle = (Container)args[0];

          this.Decorated = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence",
                                                                              Handle);

          break;
        default:
          throw new NotSupportedException();
      }
      
      // Uses dataManagement, so it must run after the field assignments above.
      InitMembers();
    }

    /// <summary>
    /// 
    /// Initializes the members: Create element accessor for each element.
    /// </summary>
    private void InitMembers()
    {
      datIsDeleted =  dataManagement.DataAspect.GetDataAccessor<bool>("IsDeleted"); 
    }

    #region IRelationAccessor Members

    #region esnTool

    /// <summary>
    /// Determines whether this accessor can remove the specified elements.
    /// </summary>
    /// <param name="elements">The elements that should be checked if they can be removed.</param>
    /// <param name="parent">The specified parent object.</param>
    /// <returns>
    /// A result that evaluates to <see cref="Result.Success">Success</see> if the specified elements can be
    /// removed; <see cref="Result.Error">Error</see> if it can not; or <see cref="Result.Irrelevant">Irrelevant</see>
    /// if this accessor has no opinion at all.
    /// </returns>
    public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      // Always reports Error, whatever the elements or parent; Remove does not consult this check.
      return Result.Error;
    }

    /// <summary>
    /// Each element is flagged IsDeleted rather than detached from the relation. Stops at the first
    /// element whose flag cannot be set, so earlier elements stay flagged; an empty sequence yields
    /// Success.
    /// </summary>
    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      foreach (IObjectBase o in eN)
      {
        if (!Remove(o).Succeeded)
        {
          return Result.Error;
        }
      }
      return Result.Success;
    }


    private IResult Remove(IObjectBase obj)
    {
      return datIsDeleted.SetValue(obj, true);
    }

    #endregion

    #endregion // IRelationAccessor Members
  }
}	
