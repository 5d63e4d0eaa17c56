using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;
using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.Dataobject.Definitions.Opcode;
using torneTec.Common.DSSecureInit;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
    /// <summary>
    /// Class <c>ValidateObjectAccessor</c> contains functions to validate the object
    /// based on license information stored in the configuration model
    /// </summary>
    public class ValidateObjectAccessor : DecoratorRelationAccessor
    {
        #region Members
        /// <summary>
        /// This member holds the GUIKernel object.
        /// </summary>
        private Access dataKernel;
        /// <summary>
        /// This member holds the mangement data object.
        /// </summary>
        private Access dataManagement;
        /// <summary>
        /// This member holds the ACM container object.
        /// </summary>
        private Container Handle;
        /// <summary>
        /// This member holds the relation accessor for finding top parent SWModule.
        /// </summary>
        private IRelationAccessor findRel;
        /// <summary>
        /// This member holds the relation accessor to tag object.
        /// </summary>
        private IRelationAccessor tagRel;
        /// <summary>
        /// This member holds the relation accessor to config object original class
        /// </summary>
        private IRelationAccessor relObjOriginal;
        /// <summary>
        /// This member holds the relation accessor to occurence original
        /// </summary>
        private IRelationAccessor relOccurrence;
        /// <summary>
        /// This member holds the data accesors for tag object
        /// </summary>
        private IDataAccessor<string> datName;
        private IDataAccessor<string> datValue; //Contains value in Code
        private IDataAccessor<string> datEntityTypeName;
        private IDataAccessor<bool> datIsAddOnCode;

        /// <summary>
        /// this flags decides if module belongs to (addOn)code or HBC model
        /// </summary>
        private ValidationFlags flags;
        private IFMessages IFMsg;
        /// <summary>
        /// This member holds the SW module for which the last license error message was shown.
        /// </summary>
        private IObjectBase oldSWModuleObj;
        #endregion

        #region ArgumentSchema
        /// <summary>
        /// This array contains the allowed Argument Schemes
        /// </summary>
        private readonly Type[][] ArgumentSchema = new Type[][] 
                                                {
                                                    new Type[]  {
                                                                    typeof(Container) ,
                                                                    typeof(IRelationAccessor),
                                                                    typeof(IRelationAccessor),
                                                                    typeof(ValidationFlags)
                                                                }
                                                };
        #endregion

        /// <summary>
        /// Constructor for the <c>ValidateObjectAccessor</c> object.
        /// </summary>
        /// <param name="kernel">GUIKernel object.</param>
        /// <param name="dataManagement">management data object.</param>
        /// <param name="args">Arguments of ValidateObjectAccessor.</param>
        public ValidateObjectAccessor(Access kernel, Access dataManagement, IList args)
        {
            this.dataKernel = kernel;
            this.dataManagement = dataManagement;
            int argumentMatch = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            switch (argumentMatch)
            {
                case 0:
                    Handle = (Container)args[0];
                    this.Decorated = (IRelationAccessor)args[1];
                    findRel= (IRelationAccessor)args[2];
                    flags = (ValidationFlags)args[3];
                    break;
                default:
                    throw new System.NotSupportedException();
            }
            InitMembers();
        }

        /// <summary>
        /// Creates and initializes all reference connections (Data- and Relationaccessors, Generators, etc.) needed by the accessor.
        /// </summary>
        private void InitMembers()
        {
           

            this.tagRel = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Tag", Handle);
            this.datName = this.dataManagement.DataAspect.GetDataAccessor<string>("Name");
            this.datValue = this.dataManagement.DataAspect.GetDataAccessor<string>("Value");
            this.datEntityTypeName = this.dataKernel.DataAspect.GetDataAccessor<string>("EntityTypeName");
            this.datIsAddOnCode = this.dataManagement.DataAspect.GetDataAccessor<bool>("IsAddOnCode");

            // The message interface of a new application root object is used to show error messages.
            var localObj = Object.CreateObject<Object>("torneTec.EIF.ApplRoot");
            this.IFMsg = Object.GetInterface<IFMessages>(localObj);

            relObjOriginal= this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", Handle);
            relOccurrence = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence", Handle);
        }

        /// <summary>
        /// Retrieval of corresponding objects.
        /// </summary>
        public override IEnumerable<IObjectBase> TopNodes
        {
            get { return Decorated.TopNodes; }
        }

        /// <summary>
        /// Retrieval of corresponding objects.
        /// </summary>
        /// <param name="t">Object to check for corresponding objects.</param>
        /// <returns>Returns an enumerable of all objects corresponding to the given object.</returns>
        public override IEnumerable<IObjectBase> Children(IObjectBase t)
        {
            return Decorated.Children(t);
        }

        public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
        {
            bool licensed = ValidateInformation(parent);
            if (!licensed)
            {
                return Result.Error;
            }
            return Decorated.CanAdd(eN, parent, follower);
            
        }

        // It won't be called anyway because we have created support for add with position.
        // But its must to decorate a function if the decorated class has the virtual function.
        public override IResult CanAdd(IEnumerable<IObjectBase> eN)
        {
            return Result.Error;
        }

        /// <summary>
        /// Check the insertion like - COP and Parent module license, License RTE
        /// </summary>
        /// <param name="srcObj">SWModule to refer insertion target.</param>
        /// <returns>License validation result <c>true/ false</c></returns>
        private bool ValidateInformation(IObjectBase srcObj)
        {
            // If COP SWModule, change the object to Top parent SWModule
            if (datEntityTypeName.GetValue(srcObj).Contains("dsEcuService_FunctionCall_"))
            {
                // Do not consider the parent SW module of COP
                // If the License of parent SWM is not matched the COP license
                // it will cause functional fail 
                // Its decision from product architectural team, 
                // use COP -> RTE license check only. 
                // Do not use COP->ParentSWM->RTE license check.
                // This will cause added on code cyclic build.
                // #333638 [4.7.0_ACM] Cluster add on code is getting cyclic build
                srcObj = relOccurrence.Children(srcObj).FirstOrDefault();
            }
            // Get the top parent SWModule
            var swModule = findRel.Children(srcObj).FirstOrDefault();
            if (swModule == null)
                swModule = srcObj;
            // Get the original SWModule if this is instance
            var oriSWModuleObj = relObjOriginal.Children(swModule).FirstOrDefault();
            if (oriSWModuleObj != null)
                swModule = oriSWModuleObj;

            var validationTag = tagRel.Children(swModule).Where(o=>datName.GetValue(o).ToLower()=="validation").FirstOrDefault();
            // step 1. If validationTag is null, its has been assumed that FDM SWModule is being added/created.
            if (validationTag != null)
            {
                // 0. Get LicenseResults from code(could be block or external code)
                var ds1000 = new DSCSecureInit4();
                List<string> allLicenseData = new List<string> { datValue.GetValue(validationTag) };
                ds1000.DS4656(allLicenseData, 0);

                // 1. Check the license data
                string errorString = "";
                bool licensed = DS9835Call(ds1000, out errorString);
                // 3. Check if alert result is fail. informe, give some error message see example.
                if (licensed == false)
                {
                    errorString += "\nPlease contact the Example Systems Support team (support@examplesystems.example).";
                    // Replace line breaks and tabs by blanks
                    errorString = errorString.Replace("\n", " ");
                    errorString = errorString.Replace("\t", " ");
                    if (oldSWModuleObj != swModule)
                    {
                        IFMsg.AddMessage(MessageType.Error, "License Manager", null, errorString);
                        oldSWModuleObj = swModule;
                    }

                    return false;
                }
                return true;
            }   
            return CheckFlagsWhenNoValidationTag(swModule, srcObj);
        }
        /// <summary>
        /// Is called when validation tag is null on SW Module and entity of object is based on input flag
        /// </summary>
        /// <param name="swModule"></param>
        /// <param name="srcObj"></param>
        private bool CheckFlagsWhenNoValidationTag(IObjectBase swModule,IObjectBase srcObj)
        {
            bool licensed = true;
            string errorString = "License check failed. Operation is not allowed by the available license(s). Please contact the Example Systems Support team (support@examplesystems.example).";
            // null case added for insert contextmenu - if role is not supported - the SCC product code is not guided that it is null.
            switch (flags)
            {
                case ValidationFlags.CheckNothing:
                    //filtering ArchObj for RteAccessor
                    //CaseLicenseCheck333380: created SWModuleLasso,TSystem by TopdSPACEEntityLasso and call TSystemAcc.CanAdd for filtering torneTec_EIF_Datahandler_ACM_TOPDSPACEEntityLasso
                    switch (datEntityTypeName.GetValue(srcObj))
                    {
                        case "torneTec_EIF_TSystem":
                            return true; 
                        // Due to license task "Shared Module dependency" SW Module should not be added under COP and Code folder
                        case "torneTec_EIF_SWModule":
                            if (datIsAddOnCode.GetValue(srcObj))
                            {
                                licensed = false;
                                break;
                            }
                            return true;
                        default:
                            // case for BaseObject, SwModuleLasso, TSystemLasso
                            return false;
                    }
                    break;
                case ValidationFlags.CheckCOPSwModule:
                    licensed = false;
                    break;
            }
            //check if its not config object. otherwise error msg will pop-up for user sided action
            if ((oldSWModuleObj != swModule) && (licensed == false))
            {
                IFMsg.AddMessage(MessageType.Error, "License Manager", null, errorString);
                oldSWModuleObj = swModule;
            }
            
            return licensed;
        }

        /// <summary>
        /// Check the given validation tag(s) that it seems to be correct. 
        /// </summary>
        /// <param name="ds1000">The license validation container IDSCSecureInit4.</param>
        /// <param name="errorString">If some error comes, return the human readable error string</param>
        /// <returns>License validation result <c>true/ false</c></returns>
        private static bool DS9835Call(DSCSecureInit4 ds1000, out string errorString)
        {
            errorString = "";
            ds1000.DS9835();
            if (ds1000.DS5901() != 0) // overall error code is ~ok.
            {
                // could not find the error code, show overall.
                errorString = ds1000.DS0133();
                return false;
            }

            return true;
        }
    }
}
