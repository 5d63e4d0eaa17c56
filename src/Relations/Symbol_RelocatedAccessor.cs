/*
 * Creates, for each software module, shifted copies of an original module's symbols. The
 * constructor takes a Container and the original module, whose segments and symbols it keeps
 * sorted by address. Children(swModule) walks those original segments. For each segment with a
 * copy-config target, it shifts every symbol inside the segment by the distance between target and
 * segment and links each new symbol back to its source. It then registers the results under
 * swModule and caches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Generation;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Dataobject.Definitions;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
    public class Symbol_RelocatedAccessor : RelationAccessorBase
    {
        private Access dataKernel;
        private Access dataManagement;
        private IObjectBase OriginalSWModule;
        /// <summary>
        /// Both sequences are lazy OrderBy queries and are evaluated again on each enumeration,
        /// including every Count() call in Children.
        /// </summary>
        private IEnumerable<IObjectBase> OriginalSegments;
        private IEnumerable<IObjectBase> OriginalSymbols;
        private Dictionary<IObjectBase, List<IObjectBase>> GeneratedForModule = new Dictionary<IObjectBase, List<IObjectBase>>();
        private IGenerator<IObjectBase> iGenSymbol;
        private IRelationAccessor iRelSegment;
        private IRelationAccessor iRelSymbol;
        private IRelationAccessor iRelCopyConfig;
        private IDataAccessor<string> datName;
        private IDataAccessor<ulong> datAddress;
        private IDataAccessor<ulong> datLength;
        private IDataAccessor<uint> datFlags;
        //argumentscheme für die objekte, die manuell erstellt werden
        private readonly Type[][] ArgumentSchema = new Type[][]
            {
                new Type[] {
			        typeof(Container),
                    typeof(IObjectBase),
                }
            };

        public Symbol_RelocatedAccessor(Access kernel, Access dataManagement, IList args)
        {
            this.dataKernel = kernel;
            this.dataManagement = dataManagement;

            //Argumentprüfung
            int retVal = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            if (retVal == 0)
                InitMembers((Container)args[0], (IObjectBase)args[1]);
            else
                throw new NotSupportedException();
        }

        private void InitMembers(Container Handle, IObjectBase origSWModule)
        {
            this.iGenSymbol = this.dataManagement.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Symbol");
            this.iRelSegment = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Segment", Handle);
            this.iRelSymbol = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Symbol", Handle);
            this.iRelCopyConfig = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_CopyConfig", Handle);
            this.datName = this.dataManagement.DataAspect.GetDataAccessor<string>("Name");
            this.datAddress = this.dataManagement.DataAspect.GetDataAccessor<ulong>("Address");
            this.datLength = this.dataManagement.DataAspect.GetDataAccessor<ulong>("Length");
            this.datFlags = this.dataManagement.DataAspect.GetDataAccessor<uint>("Flags");

            Func<IObjectBase, object> sortOrder = (obj => this.datAddress.GetValue(obj));

            this.OriginalSWModule = origSWModule;
            this.OriginalSegments = this.iRelSegment.Children(origSWModule).OrderBy(sortOrder);
            this.OriginalSymbols = this.iRelSymbol.Children(origSWModule).OrderBy(sortOrder);
        }

        public override IEnumerable<IObjectBase> TopNodes
        {
            get { return Enumerable.Empty<IObjectBase>(); }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase swModule)
        {
            // An original module without segments yields no symbols, and nothing is cached or
            // registered for swModule.
            if (this.OriginalSegments == null || !this.OriginalSegments.Any())
                return Enumerable.Empty<IObjectBase>();

            if (this.GeneratedForModule.ContainsKey(swModule))
                return this.GeneratedForModule[swModule];

            List<IObjectBase> newList = new List<IObjectBase>();
            foreach (IObjectBase segment in this.OriginalSegments)
            {
                // Stops once as many symbols have been created as the original module has; a
                // symbol lying in several segments counts once per segment.
                if (newList.Count == this.OriginalSymbols.Count())
                    break;
                ulong segBaseAddress = this.datAddress.GetValue(segment);
                // The segment range is half-open: a segment at 0x4000 with length 0x200 covers
                // 0x4000 up to 0x41FF.
                ulong segEndAddress = segBaseAddress + this.datLength.GetValue(segment);

                // Only the segment's first copy-config target is used; segments without one
                // contribute no symbols.
                IObjectBase segGOT = this.iRelCopyConfig.Children(segment).FirstOrDefault();
                if (segGOT != null)
                {
                    ulong gotBaseAddress = this.datAddress.GetValue(segGOT);
                    // Unsigned difference: a target below the segment wraps, and in an unchecked
                    // context the addition to symbolAddress wraps back. Example: segment 0x4000
                    // and target 0x9000 give 0x5000, so a symbol at 0x4010 moves to 0x9010.
                    ulong gotOffset = gotBaseAddress - segBaseAddress;

                    foreach (IObjectBase orgSymbol in this.OriginalSymbols)
                    {
                        ulong symbolAddress = this.datAddress.GetValue(orgSymbol);
                        if (symbolAddress >= segBaseAddress && symbolAddress < segEndAddress)
                        {
                            symbolAddress += gotOffset;

                            // The copy keeps the original's name, length and flags and takes only
                            // the shifted address.
                            IObjectBase newSymbol = this.iGenSymbol.Generate(this.datName.GetValue(orgSymbol),
                                symbolAddress, this.datLength.GetValue(orgSymbol),
                                (Symbol.Flags)this.datFlags.GetValue(orgSymbol));
                            // The copy-config link runs from the new symbol to the original one.
                            this.iRelCopyConfig.Add(newSymbol, orgSymbol);
                            newList.Add(newSymbol);
                        }
                    }
                }
            }
            // Registered and cached even when empty, so repeated calls for the same module return
            // this list without generating symbols again.
            this.iRelSymbol.Add(newList, swModule);
            this.GeneratedForModule.Add(swModule, newList);
            return newList;
        }
    }
}
