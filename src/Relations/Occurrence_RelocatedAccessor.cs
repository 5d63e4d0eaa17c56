/*
 * Produces relocated copies of a software module's occurrences. Each original occurrence lying
 * inside a segment that has a copy-config counterpart is regenerated at the same offset within
 * that counterpart. The constructor checks its argument list and captures the original module's
 * segments and occurrences, sorted by address. Children then builds the copies for a target module
 * on first request. It links each copy to a new status object and that status to the original
 * occurrence, attaches the copies to the target and caches the result.
 */
using System;
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations{

    public class Occurrence_RelocatedAccessor : RelationAccessorBase {
        private Access dataKernel;
        private Access dataManagement;

        private IObjectBase OriginalSWModule;
        /// <summary>
        /// Segments and occurrences are OrderBy queries, so they are re-read from the relation
        /// accessors and re-sorted on every enumeration rather than held as a snapshot.
        /// </summary>
        private IEnumerable<IObjectBase> OriginalSegments;
        private IEnumerable<IObjectBase> OriginalOccurrences;
        /// <summary>
        /// Keyed by target module. It holds the exact list returned from Children, so a second call
        /// for the same module returns that list without generating more copies.
        /// </summary>
        private Dictionary<IObjectBase, List<IObjectBase>> GeneratedForModule = new Dictionary<IObjectBase, List<IObjectBase>>();
        
        private IRelationAccessor iRelSegment;
        private IRelationAccessor iRelOccurrence;
        private IRelationAccessor iRelCopyConfig;

        private IDataAccessor<UInt64> datAddress;
        private IDataAccessor<UInt64> datLength;
        private IDataAccessor<String> datEntityTypeName;
        
        /// <summary>
        /// Creates one status object per generated copy; the two relations below join the copy to
        /// that status and the status to the original occurrence.
        /// </summary>
        private IGenerator<IObjectBase> genStatus;
        private IRelationAccessor relCfgEntToStatus;
        private IRelationAccessor relStatusToOrigCfgEnt;
        
        /// <summary>
        /// Only one accepted argument shape: a Container handle followed by the original module
        /// object; CheckArgumentSchema returns the index of the matching row.
        /// </summary>
        private Type[][] ArgumentSchema = new Type[][]{
            new Type[]{ typeof(Container), typeof(IObjectBase)  } // OriginalSWModule
        };
        
        public Occurrence_RelocatedAccessor(Access kernel, Access dataManagement, IList args) {
            dataKernel = kernel;
            this.dataManagement = dataManagement;
            int index = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            // Any result other than row 0 rejects the argument list with NotSupportedException.
            if (index == 0) {
                InitMembers(
                    (Container) args[0], 
                    (IObjectBase)args[1]
                );

            } else throw new NotSupportedException();
        }

        private void InitMembers(Container Handle, IObjectBase origSWModule) {
            // Every accessor comes from dataManagement, scoped by the handle taken from the
            // arguments.
            this.iRelSegment = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Segment", Handle);
            this.iRelOccurrence = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence", Handle);
            this.iRelCopyConfig = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_CopyConfig", Handle);

            this.datAddress = dataManagement.DataAspect.GetDataAccessor<UInt64>("Address");
            this.datLength = dataManagement.DataAspect.GetDataAccessor<UInt64>("Length");
            this.datEntityTypeName = dataManagement.DataAspect.GetDataAccessor<String>("EntityTypeName");
                     
            this.genStatus = dataManagement.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Cfg_Status");
            this.relCfgEntToStatus = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", Handle);
            this.relStatusToOrigCfgEnt = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrig", Handle);

            // Orders by the Address value, so segments and occurrences are walked from lowest to
            // highest address.
            var sorting = 
                new Func<IObjectBase, object>(obj => 
                    datAddress.GetValue(obj)
                ); 

            this.OriginalSWModule = origSWModule;
            this.OriginalSegments = iRelSegment.Children(origSWModule).OrderBy(sorting);            
            this.OriginalOccurrences = iRelOccurrence.Children(origSWModule).OrderBy(sorting);
        
        }

        #region IRelationAccessor Impl
        /// <summary>
        /// Exposes no roots; the relation is only reachable from a module passed to Children.
        /// </summary>
        public override IEnumerable<IObjectBase> TopNodes {
            get {
                return Enumerable.Empty<IObjectBase>();
            }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase swModule) {
            
            // Without original segments there is nothing to relocate into, so nothing is
            // generated, attached or cached for the module.
            if (OriginalSegments == null || !OriginalSegments.Any())
                return Enumerable.Empty<IObjectBase>();

            if (GeneratedForModule.ContainsKey(swModule))
                return GeneratedForModule[swModule];

            List<IObjectBase> generatedOccs = new List<IObjectBase>();
            
            foreach (IObjectBase Segment in this.OriginalSegments) {

                // Stops scanning further segments once as many copies exist as original
                // occurrences; the check runs only between segments, not inside the occurrence
                // loop.
                if (generatedOccs.Count == OriginalOccurrences.Count())
                    break;

                ulong segmentAddr = datAddress.GetValue(Segment);
                // The segment covers the half-open range from segmentAddr up to segmentEnd; e.g.
                // address 0x1000 with length 0x100 gives end 0x1100, so an occurrence at 0x1100 is
                // outside it.
                ulong segmentEnd = segmentAddr + datLength.GetValue(Segment);

                // Only the first copy-config child is used; a segment without one contributes no
                // copies.
                IObjectBase cfgSegment = iRelCopyConfig.Children(Segment).FirstOrDefault();

                if (cfgSegment != null) {
                    ulong cfgSegmentAddr = datAddress.GetValue(cfgSegment);
                    // Distance from the original segment to its config counterpart; e.g. segment
                    // 0x1000 and config 0x8000 give 0x7000, so an occurrence at 0x1010 is copied
                    // to 0x8010.
                    ulong displaceOffs = cfgSegmentAddr - segmentAddr;

                    foreach (IObjectBase Occurrence in this.OriginalOccurrences)
                    {
                        ulong occAddr = datAddress.GetValue(Occurrence);

                        //If Occurrence is in segment, copy and displace occurrence to fit into config-segment
                        if (occAddr >= segmentAddr && occAddr < segmentEnd)
                        {
                            occAddr += displaceOffs;

                            // The generator is looked up by the occurrence's own entity type name,
                            // so each copy is made by the generator matching its original's type.
                            IGenerator<IObjectBase> genOccurrence = dataManagement.DataAspect.GetGenerator<IObjectBase>(datEntityTypeName.GetValue(Occurrence));

                            IObjectBase genObj = genOccurrence.Generate(Occurrence, occAddr);
                            IObjectBase genStatus = this.genStatus.Generate();

                            // The copy and its original are tied together only through the fresh
                            // status object, not directly.
                            relCfgEntToStatus.Add(genStatus, genObj);
                            relStatusToOrigCfgEnt.Add(Occurrence, genStatus);

                            generatedOccs.Add(genObj);
                        }
                    }//endfor
                }
            }

            // All copies are attached to the requested module in one call, then the same list is
            // cached.
            this.iRelOccurrence.Add(generatedOccs, swModule);
            GeneratedForModule.Add(swModule, generatedOccs);


            return generatedOccs;
        }
        #endregion
    }
}
