/*
 * Builds, for each software module, new memory objects that hold rewritten copies of relocated
 * global offset tables (GOTs). The constructor takes a Container and the original software module,
 * whose memories it keeps sorted by address. Children(swModule) finds that module's segments
 * flagged as relocated GOT and locates each one's original segment through the inverse copy-config
 * relation. For every original memory that fully contains the original GOT, it builds a memory at
 * the relocated address. Each GOT entry is decoded, and if it points into another relocated
 * segment's original range, it is shifted by that segment's move distance. Results are registered
 * under the module and cached, so later calls return the same list.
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
using Segment = torneTec.EIF.Dataobject.Definitions.Segment;
using Memory = torneTec.EIF.Dataobject.Definitions.Memory;
using torneTec.EIF.Tools.Dataaspect;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
    public class MemoryGOT_RelocatedAccessor : RelationAccessorBase
    {
        private Access dataKernel;
        private Access dataManagement;
        private IObjectBase OriginalSWModule;
        /// <summary>
        /// Ordered lazily by OrderBy, so the address sort and the underlying Children query run
        /// again on every enumeration.
        /// </summary>
        private IEnumerable<IObjectBase> OriginalMemories;
        /// <summary>
        /// Cache keyed by software module; each module's list is built once and then returned
        /// unchanged.
        /// </summary>
        private Dictionary<IObjectBase, List<IObjectBase>> GeneratedForModule = new Dictionary<IObjectBase, List<IObjectBase>>();
        private IGenerator<IObjectBase> iGenMemory;
        private IRelationAccessor iRelSegment;
        private IRelationAccessor iRelCopyConfig;
        private IRelationAccessor iRelCopyConfigInverse;
        private IRelationAccessor iRelMemory;
        private IDataAccessor<ulong> datAddress;
        private IDataAccessor<ulong> datLength;
        private IDataAccessor<uint> datFlags;
        private IDataAccessor<IList<byte>> datContent;
        //argumentscheme für die objekte, die manuell erstellt werden
        private readonly Type[][] ArgumentSchema = new Type[][]
            {
                new Type[] {
			        typeof(Container),
                    typeof(IObjectBase),
                }
            };

        public MemoryGOT_RelocatedAccessor(Access kernel, Access dataManagement, IList args)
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
            this.iGenMemory = this.dataManagement.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Memory");
            this.iRelSegment = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Segment", Handle);
            this.iRelCopyConfig = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_CopyConfig", Handle);
            this.iRelCopyConfigInverse = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_CopyConfigInverse", Handle);
            this.iRelMemory = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Memory", Handle);
            this.datAddress = this.dataManagement.DataAspect.GetDataAccessor<ulong>("Address");
            this.datLength = this.dataManagement.DataAspect.GetDataAccessor<ulong>("Length");
            this.datFlags = this.dataManagement.DataAspect.GetDataAccessor<uint>("Flags");
            this.datContent = this.dataManagement.DataAspect.GetDataAccessor<IList<byte>>("Content");

            // The sort key is the Address value boxed as object, so memories are ordered by start
            // address.
            Func<IObjectBase, object> sortOrder = (obj => this.datAddress.GetValue(obj));

            this.OriginalSWModule = origSWModule;
            this.OriginalMemories = this.iRelMemory.Children(origSWModule).OrderBy(sortOrder);
        }

        public override IEnumerable<IObjectBase> TopNodes
        {
            get { return Enumerable.Empty<IObjectBase>(); }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase swModule)
        {
            // With no original memories there is nothing to copy from, and nothing is cached or
            // registered for the module.
            if (this.OriginalMemories == null || !this.OriginalMemories.Any())
                return Enumerable.Empty<IObjectBase>();

            if (this.GeneratedForModule.ContainsKey(swModule))
                return this.GeneratedForModule[swModule];

            IEnumerable<IObjectBase> segments = this.iRelSegment.Children(swModule);
            // A segment qualifies only when every bit of SegmentRelocatedGOT is set in its Flags.
            IEnumerable<IObjectBase> segmentsRelocatedGot = from s in segments
                                                            where (this.datFlags.GetValue(s) & (uint)Segment.Flags.SegmentRelocatedGOT) == (uint)Segment.Flags.SegmentRelocatedGOT
                                                            select s;
            // The remaining segments supply the address moves applied to GOT entries;
            // GetRemappedAddress ignores any of them that have no original.
            IEnumerable<IObjectBase> segmentsRelocatedNotGOT = segments.Except(segmentsRelocatedGot);
            List<IObjectBase> newList = new List<IObjectBase>();

            foreach (IObjectBase segmentGOTReloc in segmentsRelocatedGot)
            {
                ulong segGOTRelocAddress = this.datAddress.GetValue(segmentGOTReloc);
                // Only the first original linked through the inverse copy-config relation is used;
                // a relocated GOT segment without one produces no memory.
                IObjectBase segmentGOTOrig = this.iRelCopyConfigInverse.Children(segmentGOTReloc).FirstOrDefault();
                if (segmentGOTOrig != null)
                {
                    ulong segGOTOrigAddress = this.datAddress.GetValue(segmentGOTOrig);
                    ulong segGOTLength = this.datLength.GetValue(segmentGOTOrig);
                    foreach (IObjectBase memory in this.OriginalMemories)
                    {
                        ulong memoryStartAddress = this.datAddress.GetValue(memory);
                        ulong memoryEndAddress = memoryStartAddress + this.datLength.GetValue(memory);
                        // Example: a memory at 0x1000 with length 0x400 ends at 0x1400. A GOT at
                        // 0x1100 with length 0x20 ends at 0x1120 and fits, while one at 0x13F0
                        // with length 0x20 would not.
                        if ((segGOTOrigAddress >= memoryStartAddress) && (segGOTOrigAddress + segGOTLength <= memoryEndAddress))
                        {
                            // Innerhalb dieses Memory Objekts befindet sich der GOT - die neuen GOT Bytes liegen an der Adresse des verschobenen GOT
                            List<byte> newContent = AddGOTBytes(memory, segmentGOTOrig, segmentsRelocatedNotGOT);
                            // The new memory sits at the relocated GOT address and keeps the
                            // source memory's flags; its content is only the rewritten GOT bytes,
                            // not the whole memory.
                            IObjectBase newMemory = this.iGenMemory.Generate(segGOTRelocAddress, newContent, (Memory.Flags)this.datFlags.GetValue(memory));
                            // Links the original GOT segment to the new memory, then links the new
                            // memory to the memory it was derived from.
                            this.iRelCopyConfig.Add(segmentGOTOrig, newMemory);
                            this.iRelCopyConfig.Add(newMemory, memory);
                            newList.Add(newMemory);
                        }
                    }
                }

            }
            // The list is registered and cached even when empty, so a module without relocated GOT
            // segments is not scanned again.
            this.iRelMemory.Add(newList, swModule);
            this.GeneratedForModule.Add(swModule, newList);
            return newList;
        }

        private List<byte> AddGOTBytes(IObjectBase memoryObj, IObjectBase segmentGOTOrig, IEnumerable<IObjectBase> segmentsRelocatedNotGOT)
        {
            ulong memoryAddress = this.datAddress.GetValue(memoryObj);
            // Working copy of the memory content that entries are read from; the output goes to
            // rawBytes instead.
            List<byte> result = new List<byte>(this.datContent.GetValue(memoryObj));
            ulong segmentGotOrigAddress = this.datAddress.GetValue(segmentGOTOrig);
            ulong segmentGotOrigLength = this.datLength.GetValue(segmentGOTOrig);
            Segment.Flags segmentGotOrigFlags = (Segment.Flags)this.datFlags.GetValue(segmentGOTOrig);

            List<byte> rawBytes = new List<byte>();

            // Big-endian GOTs are read with endian conversion and little-endian ones unchanged; if
            // bitFlags ends up 0, the entry loop is skipped and an empty list is returned.
            BitHandler.Flags bitFlags = 0;
            if ((segmentGotOrigFlags & Segment.Flags.SegmentBigEndian) == Segment.Flags.SegmentBigEndian)
                bitFlags = BitHandler.Flags.ConvertEndian;
            else if ((segmentGotOrigFlags & Segment.Flags.SegmentLittleEndian) == Segment.Flags.SegmentLittleEndian)
                bitFlags = BitHandler.Flags.Unchanged;

            if (bitFlags != 0)
            {
                // Entry size in bytes: 4 for word, 2 for halfword, otherwise 1.
                uint byteWidth = 1;
                if ((segmentGotOrigFlags & Segment.Flags.SegmentWordSize) == Segment.Flags.SegmentWordSize)
                    byteWidth = 4;
                else if ((segmentGotOrigFlags & Segment.Flags.SegmentHalfwordSize) == Segment.Flags.SegmentHalfwordSize)
                    byteWidth = 2;

                uint totalWidth = byteWidth << 3;
                // Offset of the GOT inside the memory content. Example: a memory at 0x1000 and a
                // word-sized GOT at 0x1100 with length 0x20 give offsets 0x100 up to 0x11C, which
                // is eight 4-byte entries.
                uint startIndex = (uint)(segmentGotOrigAddress - memoryAddress);
                while (startIndex < segmentGotOrigAddress - memoryAddress + segmentGotOrigLength)
                {
                    ulong value = BitHandler.ConvertValueU(result, startIndex, 0, totalWidth, bitFlags);
                    // An entry that points into no relocated segment's original range keeps its
                    // value.
                    ulong? newValue = GetRemappedAddress(value, segmentsRelocatedNotGOT);
                    if (!newValue.HasValue)
                        newValue = value;
                    // Entries are appended in read order, so the output follows the GOT's entry
                    // order.
                    rawBytes.AddRange(BitHandler.ConvertValueU(newValue.Value, 0, 0, totalWidth, bitFlags));
                    startIndex += byteWidth;
                }
            }
            return rawBytes;
        }

        /// <summary>
        /// Returns the first matching relocation: if a segment's original range [start,
        /// start+length) contains the address, the address is shifted by the relocated minus the
        /// original start. Returns null when no segment matches.
        /// </summary>
        private ulong? GetRemappedAddress(ulong address, IEnumerable<IObjectBase> segmentsRelocatedNotGOT)
        {
            foreach (IObjectBase segment in segmentsRelocatedNotGOT)
            {
                ulong segAddress = this.datAddress.GetValue(segment);
                IObjectBase origSegment = this.iRelCopyConfigInverse.Children(segment).FirstOrDefault();
                if (origSegment != null)
                {
                    ulong origSegAddress = this.datAddress.GetValue(origSegment);
                    ulong origSegEndAddress = origSegAddress + this.datLength.GetValue(origSegment);
                    // Computed in unsigned arithmetic. When a segment moved down, the difference
                    // wraps, and in an unchecked context the addition below wraps back to the
                    // lower target. Example: original 0x2000 moved to 0x8000 gives 0x6000, so
                    // 0x2010 becomes 0x8010.
                    ulong difference = segAddress - origSegAddress;
                    if (address >= origSegAddress && address < origSegEndAddress)
                        return address + difference;
                }
            }
            return null;

        }

    }
}
