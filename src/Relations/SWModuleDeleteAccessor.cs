/*
 * Decorates the software-module relation for a handle so that removing a module sets its IsDeleted
 * value to true instead of calling the wrapped relation's Remove. The constructor accepts only a
 * single Container argument, then resolves the accessors from the management and kernel data
 * aspects. CanRemove rejects the batch if any object lacks a status child yet has an original
 * entity under the inverse status relation. Remove sets the flag object by object and stops at the
 * first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.EIF.Dataobject.Definitions.Application;
using torneTec.EIF.Dataobject.Definitions.Opcode;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
  public class SWModuleDeleteAccessor : DecoratorRelationAccessor
  {
    Access dataKernel;
    Access dataManagement;
    Container Handle;
    IDataAccessor<bool> datIsDeleted;
    IRelationAccessor relCfgEntToStatus;
    IRelationAccessor relStatusToOrigCfgEntInv;

    readonly System.Type[][] ArgumentSchema = { new System.Type[] { typeof(Container) } };

    public SWModuleDeleteAccessor(Access kernel, Access dataManagement, System.Collections.IList args)
    {
      this.dataKernel = kernel;
      this.dataManagement = dataManagement;

      // The only accepted layout is a single Container; anything else throws
      // NotSupportedException.
      int schemaIndex = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
      switch (schemaIndex)
      {
        case 0:
          Handle = (Container)args[0];
          this.Decorated = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", Handle);
          break;
        default:
          throw new NotSupportedException();
      }

      InitMembers();
    }

    private void InitMembers()
    {
      datIsDeleted = dataManagement.DataAspect.GetDataAccessor<bool>("IsDeleted");
      relCfgEntToStatus = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", Handle);
      // Unlike the two accessors above, this inverse relation comes from the kernel aspect and is
      // obtained without the handle.
      relStatusToOrigCfgEntInv = dataKernel.DataAspect.GetRelationAccessor("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrigInverse");
    }

    public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      IResult result = Result.Success;
      foreach (IObjectBase o in eN)
      {
        // An object that has a status is removable. Without a status, it blocks removal only if
        // the inverse relation finds an original entity: no status and an original gives Error,
        // while no status and no original leaves Success. Every object is still checked.
        if (null == relCfgEntToStatus.Children(o).FirstOrDefault())
        {
          IObjectBase origCfgEnt = relStatusToOrigCfgEntInv.Children(o).FirstOrDefault();
          if (null != origCfgEnt)
          {
            result = Result.Error;
          }
        }
      }
      return result;
    }

    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      foreach (IObjectBase o in eN)
      {
        // Returns at the first failure, and objects handled before it stay marked deleted.
        if (!this.Remove(o).Succeeded)
        {
          return Result.Error;
        }
      }
      return Result.Success;
    }

    private IResult Remove(IObjectBase obj)
    {
      // The result of setting IsDeleted to true is returned unchanged.
      return this.datIsDeleted.SetValue(obj, true);
    }
  }
}
