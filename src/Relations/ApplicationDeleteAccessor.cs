using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.EIF.Dataobject.Definitions.SWModule;
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
    /// <summary>
    /// This Relation Accessor is used to delete SwModule, Processor and Memory
    /// </summary>
    public class ApplicationDeleteAccessor: DecoratorRelationAccessor
    {
        #region Members
        /// <summary>
        /// kernel container
        /// </summary>
        private readonly Access dataKernel = null;
        /// <summary>
        /// management container
        /// </summary>
        private readonly Access dataManagement = null;        
        /// <summary>
        /// ACM Container instance
        /// </summary>
        private readonly Container Handle = null;
        /// <summary>
        /// Variable to reference to DataAccessor holding the value responsible for marking the object as deleted
        /// </summary>
        private IDataAccessor<bool> datIsDeleted;
        /// <summary>
        /// Reference to SWModules relation accessor
        /// </summary>
        private IRelationAccessor relSWModules;
        /// <summary>
        /// Reference to delete relation accessor
        /// </summary>
        private IRelationAccessor relDelete;
        #endregion
        #region ArgumentSchema
        /// <summary>
        /// This array contains the allowed Argument Schemes
        /// </summary>
        private readonly System.Type[][] ArgumentSchema = new System.Type[][] 
                                                {
                                                    new System.Type[]  {
                                                                    typeof(Container)                                                                  
                                                                    }
                                                };
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kernel">Reference to kernel</param>
        /// <param name="dataManagement">Reference to management</param>
        /// <param name="args">Arguments passed to accessor</param>
        public ApplicationDeleteAccessor(Access kernel, Access dataManagement, IList args)
        {
            this.dataKernel = kernel;
            this.dataManagement = dataManagement;
            // Only result 0, the single-Container schema, is accepted; anything else throws
            // NotSupportedException.
            int argumentMatch = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            switch (argumentMatch)
            {
                case 0:
                    Handle = (Container)args[0];
                    this.Decorated = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Application", Handle);
                    break;
                default:
                    throw new System.NotSupportedException();
            }
            // InitMembers reads Handle, so it must run after the argument switch has set it.
            InitMembers();
        }
        /// <summary>
        /// Initialisation of accessor members
        /// </summary>
        private void InitMembers()
        {
            this.datIsDeleted = dataManagement.DataAspect.GetDataAccessor<bool>("IsDeleted");
            this.relSWModules = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", Handle);
            this.relDelete = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_GUIHandler_Delete", Handle);
        }
        #region Overrides
        /// <summary>
        /// Delete always succeeds
        /// </summary>
        /// <param name="eN">Objects to be removed</param>
        /// <param name="parent">Parent node</param>
        /// <returns></returns>
        public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            // Reports success without looking at the objects, so this accessor never vetoes a
            // removal.
            return Result.Success;
        }

        /// <summary>
        /// Remove objects
        /// </summary>
        /// <param name="eN">Objects to be removed</param>
        /// <param name="parent">Parent node</param>
        /// <returns></returns>
        public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            // Stops at the first failing application. Applications already processed stay deleted
            // and are not restored.
            foreach (IObjectBase curAppl in eN)
            {
                if (Remove(curAppl, parent).Succeeded)
                    continue;

                return Result.Error;
            }
            return Result.Success;
        }

        /// <summary>
        /// Remove objects
        /// </summary>
        /// <param name="appl">Object to be removed</param>
        /// <param name="parent">Parent node</param>
        /// <returns></returns>
        private IResult Remove(IObjectBase appl, IObjectBase parent)
        {
            // First remove SwModules and therefore all connected objects
            var SWModules  = relSWModules.Children(appl).ToList();
            // SWModules is a snapshot taken by ToList, so removals through relDelete cannot change
            // the list being looped over.
            for (int i = 0; i < SWModules.Count; i++)
            {
                // A failing module aborts before IsDeleted is set on the application. Modules
                // removed before it stay removed.
                if (!relDelete.Remove(SWModules[i], appl).Succeeded)
                    return Result.Error;
            }

            // The application is only flagged IsDeleted, not taken out of the relation. The result
            // of the flag write becomes the result of the removal.
            return datIsDeleted.SetValue(appl, true);

        }
        #endregion
    }
}
