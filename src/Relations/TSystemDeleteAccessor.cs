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
    /// This Relation Accessor is used to delete TSystem objects
    /// </summary>
    public class TSystemDeleteAccessor: DecoratorRelationAccessor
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
        /// Reference to ConfigEntToStatus relation accessor
        /// </summary>
        private IRelationAccessor relCfgEntToStatus;
        /// <summary>
        /// Reference to StatusToOrigCfgEntInv relation accessor
        /// </summary>
        private IRelationAccessor relStatusToOrigCfgEntInv;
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
        public TSystemDeleteAccessor(Access kernel, Access dataManagement, IList args)
        {
            this.dataKernel = kernel;
            this.dataManagement = dataManagement;
            int argumentMatch = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            switch (argumentMatch)
            {
                case 0:
                    // Handle is assigned before InitMembers runs, because two of the accessors
                    // created there are bound to this container.
                    Handle = (Container)args[0];
                    // Queries and additions pass through to the TSystem relation of this
                    // container. Only removal is overridden.
                    this.Decorated = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_TSystem", Handle);
                    break;
                default:
                    throw new System.NotSupportedException();
            }
            // This must follow the switch, since InitMembers reads Handle.
            InitMembers();
        }
        /// <summary>
        /// Initialisation of accessor members
        /// </summary>
        private void InitMembers()
        {
            this.datIsDeleted = dataManagement.DataAspect.GetDataAccessor<bool>("IsDeleted");
            this.relCfgEntToStatus = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", Handle);
            // This relation comes from the kernel and is not bound to the container, unlike the
            // other two.
            this.relStatusToOrigCfgEntInv = dataKernel.DataAspect.GetRelationAccessor("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrigInverse");
        }
        #region Overrides
        /// <summary>
        /// Delete fails for an object without configuration entity that still has an original configuration entity
        /// </summary>
        /// <param name="eN">Objects to be removed</param>
        /// <param name="parent">Parent node</param>
        /// <returns></returns>
        public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            // An empty list yields Success. The loop does not stop at a blocking object, but a
            // single one makes the result Error.
            var result = Result.Success;
            foreach (var tSys in eN)
            {
                var configEnt = relCfgEntToStatus.Children(tSys).FirstOrDefault();  
                // But if its instance (modified object),
                // Config object should be remapped to next new origin first to handle ACM sample project backward compatibility to represent shared object
                if (configEnt == null)
                {
                    // This lookup is reached only when the object has no status configuration
                    // entity.
                    var origCfgEnt = relStatusToOrigCfgEntInv.Children(tSys).FirstOrDefault();
                    if (origCfgEnt != null)
                    {
                        result = Result.Error;
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Remove objects
        /// </summary>
        /// <param name="eN">Objects to be removed</param>
        /// <param name="parent">Parent node</param>
        /// <returns></returns>
        public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            // Objects are marked one by one. On the first failure the loop returns Error, and
            // objects already marked stay deleted.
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
        /// <param name="tSystem">Object to be removed</param>
        /// <param name="parent">Parent node</param>
        /// <returns></returns>
        private IResult Remove(IObjectBase tSystem, IObjectBase parent)
        {
            // The object is flagged as deleted, not detached, so it stays reachable through the
            // decorated relation.
            return datIsDeleted.SetValue(tSystem, true);
        }
        #endregion
    }
}
