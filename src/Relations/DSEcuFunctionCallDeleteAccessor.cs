/*
 * Deletes function-call objects by taking them out of their occurrence and handing the removal to
 * an occurrence-adder relation. The constructor needs a single Container argument and wraps the
 * occurrence relation as the decorated accessor. It then registers both Access instances in that
 * container before it fetches any relation accessors. A batch is removed one object at a time. For
 * each object that has an occurrence, its opcodes are flagged as deleted and the object is removed
 * through an adder built around the owning software module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data.Helpers.Misc;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
    public class DSEcuFunctionCallDeleteAccessor : DecoratorRelationAccessor
    {
        private Access dataKernel;
        private Access dataManagement;
        /// <summary>
        /// Shared context container passed to each relation accessor fetched here; InitMembers and
        /// every Remove call add entries to it.
        /// </summary>
        private Container Handle;
        private IDataAccessor<string> datEntityTypeName;
        private IDataAccessor<bool> datClientIsDeleted;
        private IRelationAccessor relOccurrences;
        private IRelationAccessor relOccurrenceInverse;
        private IRelationAccessor relOpcodeSequence;
        //argumentscheme für die objekte, die manuell erstellt werden
        private readonly Type[][] ArgumentSchema = new Type[][]
            {
                new Type[] {
			        typeof(Container),
                }
            };

        public DSEcuFunctionCallDeleteAccessor(Access kernel, Access dataManagement, IList args)
        {
            this.dataKernel = kernel;
            this.dataManagement = dataManagement;

            //Argumentprüfung
            int retVal = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            // Any non-zero result means args did not match the one-Container schema, and the
            // constructor throws NotSupportedException.
            if (retVal == 0)
            {
                Handle = (Container)args[0];
                Decorated = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence", Handle);
            }
            else
            {
                throw new NotSupportedException();
            }

            InitMembers();
        }

        private void InitMembers()
        {
            // Registers the management Access under its type and the kernel Access under the key
            // DataKernel before the relation accessors below are requested with this Handle.
            Handle.Add(typeof(Access), this.dataManagement);
            Handle.Add("DataKernel", typeof(Access), this.dataKernel);

            this.datEntityTypeName = this.dataKernel.DataAspect.GetDataAccessor<string>("EntityTypeName");
            this.datClientIsDeleted = this.dataManagement.DataAspect.GetDataAccessor<bool>("IsDeleted");
            this.relOccurrences = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence", Handle);
            this.relOccurrenceInverse = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_OccurrenceInverse", Handle);
            this.relOpcodeSequence = this.dataKernel.DataAspect.GetRelationAccessor("torneTec_EIF_Opcode_Sequence");
        }

        /// <summary>
        /// Always reports success, so this check never blocks a removal; only Remove decides the
        /// outcome.
        /// </summary>
        public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            return Result.Success;
        }

        public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            // Stops at the first object whose removal fails and returns Error; objects handled
            // before it are not rolled back here.
            foreach (IObjectBase obj in eN)
                if (!Remove(obj, parent).Succeeded)
                    return Result.Error;

            return Result.Success;
        }

        private IResult Remove(IObjectBase obj, IObjectBase parent)
        {
            // Holds state for the occurrence adder built below; a fresh container is created for
            // each removed object.
            Container contFunctionCalls = new Container("SetIsDeletedForFunctionCalls", "");
            IRelationAccessor relObjectsVisible = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_GUIHandler_Objects_Visible", this.Handle);
            this.Handle.Add("torneTec_EIF_Objects_Visible", typeof(IRelationAccessor), relObjectsVisible);

            //der Occurrence des Funktionsaufrufs
            IObjectBase oAddress = this.relOccurrences.Children(obj).FirstOrDefault();
            // An object without an occurrence child is left untouched and counts as a successful
            // removal.
            if (oAddress != null)
            {
                // Auch alle anderen Objekte, die auf das Occurrence-Objekt zeigen, müssen auf die rausgeschnittenen FA
                // zeigen
                IObjectBase newSWModuleTemp = this.relOccurrenceInverse.Children(oAddress).Where(o => this.datEntityTypeName.GetValue(o) == "torneTec_EIF_SWModule").FirstOrDefault();
                // newSWModuleTemp is null when no inverse occurrence has the entity type
                // torneTec_EIF_SWModule, and it is passed on unchanged in that case.
                IRelationAccessor occurrenceAdder = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_OccurrenceAdder", Handle,
                       newSWModuleTemp, relObjectsVisible, true, contFunctionCalls);
                // When the caller supplies no parent, the first inverse occurrence of the object
                // itself that is not a software module is used; this can still be null.
                if (parent == null)
                {
                    parent = this.relOccurrenceInverse.Children(obj).Where(o => this.datEntityTypeName.GetValue(o) != "torneTec_EIF_SWModule").FirstOrDefault();
                }

                // The opcode list is materialised before flagging, and the flags are set before
                // the adder's Remove runs, so they are in place whatever that call returns.
                List<IObjectBase> opcodes = this.relOpcodeSequence.Children(obj).ToList();
                for (int i = 0; i < opcodes.Count; i++)
                {
                    this.datClientIsDeleted.SetValue(opcodes[i], true);
                }

                return occurrenceAdder.Remove(obj, parent);
            }

            return Result.Success;
        }

    }
}
