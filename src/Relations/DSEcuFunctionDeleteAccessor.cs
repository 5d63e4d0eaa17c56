/*
 * Decorates the "torneTec_EIF_SWModule_Occurrence" relation accessor so that removing objects
 * marks them deleted rather than handing them to the decorated accessor. The constructor takes a
 * single Container handle, and InitMembers registers both Access instances in it before resolving
 * the data and relation accessors that Remove uses. For each object, Remove passes its
 * non-SWModule parents to the delete relation, flags its opcodes as deleted on the client side,
 * sets linked statuses to 1, and sets kernel IsDeleted on a related kernel object and on the
 * object itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
    public class DSEcuFunctionDeleteAccessor : DecoratorRelationAccessor
    {
        private Access dataKernel;

        private Access dataManagement;

        /// <summary>
        /// The Container taken from the constructor arguments; it is shared with every
        /// management-side relation accessor fetched in the constructor and in InitMembers.
        /// </summary>
        private Container Handle;

        private IDataAccessor<Bool3> datIsDeleted;

        private IDataAccessor<bool> datClientIsDeleted;

        private IDataAccessor<string> datEntityTypeName;

        private IDataAccessor<uint> datStatus;

        // Relations
        private IRelationAccessor relDelete;

        private IRelationAccessor relOccurrenceInverse;

        private IRelationAccessor relOpcode;

        private IRelationAccessor relCfgEntToStatus;
        private IRelationAccessor relStatusToOrigCfgEntInv;

        //Schema
        Type[][] ArgumentSchema = new Type[][] { new Type[] { typeof(Container) } };

        public DSEcuFunctionDeleteAccessor(Access kernel, Access dataManagement, IList args)
        {
            this.dataKernel = kernel;
            this.dataManagement = dataManagement;

            // Case 0 is taken to be the single-Container schema; any other argument list throws
            // NotSupportedException, so InitMembers never runs without Handle set.
            int s = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            switch (s)
            {
                // handle parameter based constructor
                case 0:
                    //[0] Handle
                    Handle = (Container)args[0];
                    Decorated = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence", Handle);
                    break;

                default:
                    throw new NotSupportedException();
            }

            InitMembers();
        }

        private void InitMembers()
        {
            // Both Access objects go into Handle before the management relation accessors below
            // are created with it.
            Handle.Add(typeof(Access), dataManagement);
            Handle.Add("DataKernel", typeof(Access), dataKernel);

            datEntityTypeName = dataKernel.DataAspect.GetDataAccessor<string>("EntityTypeName");
            datIsDeleted = dataKernel.DataAspect.GetDataAccessor<Bool3>("IsDeleted");
            datClientIsDeleted = dataManagement.DataAspect.GetDataAccessor<bool>("IsDeleted");
            datStatus = dataKernel.DataAspect.GetDataAccessor<UInt32>("Status");

            relDelete = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_GUIHandler_Delete", Handle);
            relOccurrenceInverse = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_OccurrenceInverse", Handle);
            relOpcode = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Opcode", Handle);

            relCfgEntToStatus = dataKernel.DataAspect.GetRelationAccessor("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status");
            relStatusToOrigCfgEntInv = dataKernel.DataAspect.GetRelationAccessor("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrigInverse");
        }

        public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            // Returns Error for any input; Remove does not call it.
            return Result.Error;
        }

        public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            foreach (IObjectBase o in eN)
            {
                // Stops at the first failure, and objects already handled stay changed.
                if (!Remove(o, parent).Succeeded)
                {
                    return Result.Error;
                }
            }
            return Result.Success;
        }

        private IResult Remove(IObjectBase obj, IObjectBase parent)
        {
            IEnumerable<IObjectBase> occurrenceParents = relOccurrenceInverse.Children(obj);
            // If no parent has this type name, swModule is null and no parent is excluded from the
            // removal below.
            IObjectBase swModule = occurrenceParents.Where(o => datEntityTypeName.GetValue(o) == "torneTec_EIF_SWModule").FirstOrDefault();
            // Except also drops duplicates; for parents A (SWModule), B and B, only B is passed
            // on.
            IEnumerable<IObjectBase> otherParents = occurrenceParents.Except(new IObjectBase[] { swModule });
            // The result of this removal is ignored.
            relDelete.Remove(otherParents, null);

            List<IObjectBase> opcodes = relOpcode.Children(obj).ToList();

            for (int i = 0; i < opcodes.Count; i++)
            {
                // Opcodes use the management-side bool IsDeleted, not the kernel Bool3 flag.
                datClientIsDeleted.SetValue(opcodes[i], true);
            }

            IEnumerable<IObjectBase> statuses = relStatusToOrigCfgEntInv.Children(obj);
            // Guards against the relation returning null instead of an empty sequence.
            if (statuses != null)
            {
                foreach (var status in statuses)
                {
                    datStatus.SetValue(status, 1);
                }
            }

            // Mark EcuFunction as deleted in kernel

            {
                // Only the first child is marked; any further children stay unchanged.
                IObjectBase kernelEcuFunction = relCfgEntToStatus.Children(obj).FirstOrDefault();
                if (kernelEcuFunction != null)
                {
                    datIsDeleted.SetValue(kernelEcuFunction, Bool3.True);
                }

                // This result alone decides whether Remove on the whole sequence continues.
                return datIsDeleted.SetValue(obj, Bool3.True);
            }
        }

    }
}
