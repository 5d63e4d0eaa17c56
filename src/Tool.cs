/*
 * Builds and registers the per-module set of accessors, generators and free-space functors that
 * the ACM data handling works with. GetTool keeps one instance per software module object in a
 * static dictionary and creates it on first request. The constructor wraps a base tool and fetches
 * relation accessors from its data aspect. From these it derives flag-filtered segment views and
 * views rooted at the module or its application, adding each to the base tool's handle under a
 * name and a type. The two functors compute free areas on demand from the current segment
 * relations.
 */
#region Usings
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
#endregion

namespace torneTec.EIF.Datahandler.ACM
{
    #region Imports

    using System;
    using System.Linq;
    using System.Collections.Generic;

    using InterfaceTool = torneTec.EIF.Tools.Application.ToolApplication;

    #endregion

   
	public class Tool : DecoratorRelationAccessor
	{
        /// <summary>
        /// Taken from the base tool rather than from the constructor argument; this is the
        /// container that the registrations below are added to.
        /// </summary>
        public readonly Container Handle;
        public readonly Container Flags;
        public readonly Tools.Base.Tool BaseTool;

        public readonly IRelationAccessor iRelApplication;
        public readonly IRelationAccessor iRelTSystem;
        public readonly IRelationAccessor iRelOccurrence;
        public readonly IRelationAccessor iRelOpcodeSequence;
        public readonly IRelationAccessor iRelOpcode;
        public readonly IRelationAccessor iRelOccurrenceAdder;
        

        #region Static Instance-Tool Access

        /// <summary>
        /// Keyed by software module object; through GetTool an instance is built at most once per
        /// key.
        /// </summary>
        private static Dictionary<IObjectBase, Tool> ACMToolDatabase = new Dictionary<IObjectBase, Tool>();

        public static Tool GetTool(Container Handle, IObjectBase iObjectSWModule, Container Flags)
        {
            // Only the first call for a module uses Handle and Flags; later calls return the
            // stored tool whatever arguments are passed.
            if (!ACMToolDatabase.ContainsKey(iObjectSWModule))
            {
                ACMToolDatabase.Add(iObjectSWModule, new Tool(Handle, iObjectSWModule, Flags));
            }

            return ACMToolDatabase[iObjectSWModule];
        }     
        #endregion

        /// <summary>
        /// Private so that instances come only through GetTool's cache.
        /// </summary>
        private Tool(Container Handle, IObjectBase iObjectSWModule, Container Flags)
        {
            BaseTool = new Tools.Base.Tool(Handle, Flags);
            this.Handle = BaseTool.Handle;
            this.Flags = BaseTool.Flags;

            #region BaseTool Access

            // Lookups in this constructor pass the Handle parameter, which shadows the field of
            // the same name.
            iRelApplication = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Application", Handle);
            iRelTSystem = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystem", Handle);

            iRelOccurrence = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Occurrence", Handle);
            iRelOpcodeSequence = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode_Sequence", Handle);

            #region Opcode
            IRelationAccessor iRelOpcodeInfo_Database = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode_Info", Handle);
            IRelationAccessor iRelOpcodeSequenceInfo_Database = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode_Sequence_Info", Handle);

            #endregion

            #region SWModule Info
            IRelationAccessor iRelSegment = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Segment", Handle);
            IRelationAccessor iRelMemory = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Memory", Handle);

            // The first application child of the module roots the opcode-info views and every
            // segment query in the functors; it is null when the module has no application child.
            IObjectBase iObjectApplication = iRelApplication.Children(iObjectSWModule).FirstOrDefault();
            
            //Flags
            
            IRelationAccessor iRelSegmentCodeFree = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable", Handle, iRelSegment, 4097u, 0u);
            // These flagable views, including the one above, each filter iRelSegment by the
            // numeric pair passed. Four are registered below under the code and data free and
            // reserved names.
            IRelationAccessor iRelSegmentCodeNonFree = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable", Handle, iRelSegment, 4096u, 1u);
            IRelationAccessor iRelSegmentDataFree = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable", Handle, iRelSegment, 8193u, 0u);

            IRelationAccessor iRelSegmentDataNonFree = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable", Handle, iRelSegment, 8192u, 1u);
            // Not registered on the handle; used only as the reserved-segment input of the code
            // free-area functor.
            IRelationAccessor iRelSegmentNonFree = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable", Handle, iRelSegment, 0u, 1u);
            #endregion
            // TopNodes views root a database relation at a fixed object: the opcode info views at
            // the application, the segment and memory views at the module.
            BaseTool.Handle.Add("torneTec_EIF_Opcode_Info", typeof(IRelationAccessor), BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_TopNodes", Handle, iObjectApplication, iRelOpcodeInfo_Database));
            BaseTool.Handle.Add("torneTec_EIF_Opcode_Sequence_Info", typeof(IRelationAccessor), BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_TopNodes", Handle, iObjectApplication, iRelOpcodeSequenceInfo_Database));
            
            BaseTool.Handle.Add("torneTec_EIF_Segment", typeof(IRelationAccessor), BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_TopNodes", Handle, iObjectSWModule, iRelSegment));
            BaseTool.Handle.Add("torneTec_EIF_Memory", typeof(IRelationAccessor), BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_TopNodes", Handle, iObjectSWModule, iRelMemory));

            BaseTool.Handle.Add("torneTec_EIF_Segment_Code_Free", typeof(IRelationAccessor), iRelSegmentCodeFree);
            BaseTool.Handle.Add("torneTec_EIF_Segment_Code_Reserved", typeof(IRelationAccessor), iRelSegmentCodeNonFree);
            BaseTool.Handle.Add("torneTec_EIF_Segment_Data_Free", typeof(IRelationAccessor), iRelSegmentDataFree);
            BaseTool.Handle.Add("torneTec_EIF_Segment_Data_Reserved", typeof(IRelationAccessor), iRelSegmentDataNonFree);
            #endregion

            #region Relation/Data - Accessors
            
            iRelOpcode = BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Opcode", Handle);
            BaseTool.Handle.Add("torneTec_EIF_Opcode", typeof(IRelationAccessor), iRelOpcode);
            
            // The parameter view wraps a freshly fetched parameter relation rooted at the module,
            // built inline in one expression.
            BaseTool.Handle.Add("torneTec_EIF_SWModule_Parameter", typeof(IRelationAccessor), BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_TopNodes", Handle, iObjectSWModule, BaseTool.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Parameter", Handle)));
            #endregion

            #region Generators

            // This name is also registered above for the segment relation accessor; this entry is
            // added with the generator type instead.
            BaseTool.Handle.Add("torneTec_EIF_Segment", typeof(IGenerator<IObjectBase>), BaseTool.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_Segment", BaseTool.Handle, BaseTool.Flags));
            BaseTool.Handle.Add("torneTec_EIF_Opcode", typeof(IGenerator<IObjectBase>), BaseTool.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_Opcode", BaseTool.Handle, BaseTool.Flags));
            BaseTool.Handle.Add("torneTec_EIF_Memory", typeof(IGenerator<IObjectBase>), BaseTool.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_Memory", BaseTool.Handle, BaseTool.Flags));
            #endregion

            #region Functors

            //Add Free-Code/Data-Functors
            BaseTool.Handle.Add("FreeCodeAreasFunctor", typeof(Func<Dictionary<UInt64, UInt64>>),
                new Func<Dictionary<UInt64, UInt64>>(() =>
                {
                    // Evaluated each time the functor is invoked, so the free areas reflect the
                    // segment relations at call time rather than at construction.
                    IEnumerable<IObjectBase> freeSegments = iRelSegmentCodeFree.Children(iObjectApplication);
                    IEnumerable<IObjectBase> allSegments = iRelSegment.Children(iObjectApplication);
                    IEnumerable<IObjectBase> nonFreeSegments = iRelSegmentNonFree.Children(iObjectApplication);

                    // The interface tool receives the free code segments and the reserved segments
                    // as a two-item list, in that order, and computes the free spaces from them.
                    InterfaceTool Tool = new InterfaceTool(BaseTool.Handle.Get<Access>(), new List<Object>() { freeSegments, nonFreeSegments });
                    return Tool.GetFreeSpaces();
                }));

            BaseTool.Handle.Add("FreeDataAreasFunctor", typeof(Func<Dictionary<UInt64, UInt64>>),
                new Func<Dictionary<UInt64, UInt64>>(() =>
                {
                    // Same as the code functor, but fed from the data-free and data-reserved
                    // views.
                    InterfaceTool Tool = new InterfaceTool(BaseTool.Handle.Get<Access>(), new List<Object>() { iRelSegmentDataFree.Children(iObjectApplication), iRelSegmentDataNonFree.Children(iObjectApplication) });
                    return Tool.GetFreeSpaces();
                }));
            #endregion
        }

      

    }//class Tool
}//namespace
