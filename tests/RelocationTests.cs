/*
 * Exercises the relocation accessors on a module pair, original and its copy, which xUnit builds
 * fresh for each test. Segments are first placed into free RAM blocks. Symbols, occurrences and
 * GOT memory then follow whichever segments moved, by way of the CopyConfig link from each source
 * segment to its moved twin, which the Relocated helper sets up. Results are read as children of
 * copy. The memory merge reads under original and folds copied memory into the original block
 * whose range it falls in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using Xunit;
using static ACM.Tests.Model;

namespace ACM.Tests
{
   /// <summary>Relocation of a module's segments, symbols, occurrences and GOT memory, and the memory merge.</summary>
   public class RelocationTests
   {
      /// <summary>
      /// Bits for the segment Flags value in the GOT tests; one byte order is combined with one
      /// entry width, e.g. GOT | BigEndian | Word is 0x98.
      /// </summary>
      private const uint GOT = 0x8, BigEndian = 0x10, LittleEndian = 0x40, Word = 0x80, HalfWord = 0x100;
      /// <summary>
      /// xUnit creates a new instance for each test, so original, copy and code start with no links
      /// every time.
      /// </summary>
      private readonly IObjectBase original = New("torneTec_EIF_SWModule");
      private readonly IObjectBase copy = New("torneTec_EIF_SWModule");
      /// <summary>
      /// Spans 0x1000 up to 0x1100: addresses 0x1010, 0x1020 and 0x10FC fall inside it, while
      /// 0x3000 and 0x5000 do not, which the tests below rely on.
      /// </summary>
      private readonly IObjectBase code = Segment("code", 0x1000, 0x100);

      public RelocationTests()
      {
         // Before any test body runs, copy gets original as its child under the
         // configuration-original relation.
         Link("torneTec_EIF_Configuration_Object_Original", copy, original);
      }

      /// <summary>
      /// Builds a twin of segment at address with the same name, length and flags. It links the
      /// source under original and the twin under copy, and pairs them through CopyConfig, the
      /// mapping the symbol, occurrence and GOT accessors are expected to follow.
      /// </summary>
      private IObjectBase Relocated(IObjectBase segment, ulong address)
      {
         IObjectBase relocated = Segment(Get<string>(segment, "Name"), address, Get<ulong>(segment, "Length"), Get<uint>(segment, "Flags"));
         Link("torneTec_EIF_Segment", original, segment);
         Link("torneTec_EIF_Segment", copy, relocated);
         Link("torneTec_EIF_CopyConfig", segment, relocated);
         return relocated;
      }

      [Fact]
      public void SegmentsMoveToTheFirstFreeBlockAlignedTo8()
      {
         // data carries flags 0x2000 so the test can check that relocation keeps them.
         IObjectBase data = Segment("data", 0x1100, 0x80, 0x2000);
         // The 0x100-byte block at 0x4000 cannot hold code plus data (0x180 bytes), so placement
         // has to skip to the block at 0x8004.
         IObjectBase[] free = { Segment("small", 0x4000, 0x100), Segment("free", 0x8004, 0x200) };

         IRelationAccessor relocation = Relation("torneTec_EIF_Datahandler_ACM_Segment_Relocated", Handle, new[] { code, data }, free, Array.Empty<IObjectBase>());
         // A second relocation over another free block is built after the first; the first one's
         // results must not change because of it.
         Relation("torneTec_EIF_Datahandler_ACM_Segment_Relocated", Handle, new[] { code }, new[] { Segment("other", 0x6000, 0x100) }, Array.Empty<IObjectBase>());
         var relocated = relocation.Children(copy).ToList();
         // Asking twice must give the same segment objects, not a fresh copy per call.
         Assert.Equal(relocated, relocation.Children(copy));

         // 0x8004 rounds up to 0x8008 for code, and data follows directly at 0x8008 + 0x100 =
         // 0x8108.
         Assert.Equal(new ulong[] { 0x8008, 0x8108 }, relocated.Select(s => Get<ulong>(s, "Address")));
         Assert.Equal(new[] { "code", "data" }, Names(relocated));
         Assert.Equal(0x2000u, Get<uint>(relocated[1], "Flags"));
         // Only data is checked here: its CopyConfig child is its moved copy.
         Assert.Equal(new[] { relocated[1] }, Children("torneTec_EIF_CopyConfig", data));
         Assert.Equal(relocated, Children("torneTec_EIF_Segment", copy));
      }

      [Fact]
      public void SegmentsWithoutSpaceAreNotRelocatedAndAMessageIsPosted()
      {
         IObjectBase[] free = { Segment("free", 0x8000, 0x200) };
         // Of the 0x200 free bytes at 0x8000, the used block takes the first 0x180, leaving 0x80
         // at 0x8180, too small for the 0x100-byte code segment.
         IObjectBase[] used = { Segment("used", 0x8000, 0x180) };

         var relocated = Relation("torneTec_EIF_Datahandler_ACM_Segment_Relocated", Handle, new[] { code }, free, used).Children(copy);

         // A failed placement yields no children at all, and the posted message names the size
         // that did not fit.
         Assert.Empty(relocated);
         Assert.Equal("The Software Module segments could not be relocated. No free RAM memory block of 0x100 bytes is available. "
            + "Check the segment definitions in the Software Module description files.", Messages().Last());
      }

      [Fact]
      public void SymbolsInARelocatedSegmentAreCopiedAndDisplaced()
      {
         Relocated(code, 0x8000);
         // counter at 0x1010 lies in code; outside at 0x3000 lies in no relocated segment.
         IObjectBase symbol = Data.GetGenerator<IObjectBase>("torneTec_EIF_Symbol").Generate("counter", 0x1010UL, 4UL, 0u);
         IObjectBase outside = Data.GetGenerator<IObjectBase>("torneTec_EIF_Symbol").Generate("outside", 0x3000UL, 4UL, 0u);
         Link("torneTec_EIF_Symbol", original, symbol, outside);

         IRelationAccessor relocation = Relation("torneTec_EIF_Datahandler_ACM_Symbol_Relocated", Handle, original);
         var symbols = relocation.Children(copy).ToList();
         Assert.Equal(symbols, relocation.Children(copy));

         // Only counter is copied, and it keeps its offset of 0x10: 0x8000 + 0x10 = 0x8010.
         Assert.Equal(new[] { "counter" }, Names(symbols));
         Assert.Equal(0x8010UL, Get<ulong>(symbols[0], "Address"));
         // The copy is reachable from the source symbol through CopyConfig and is also linked
         // under copy.
         Assert.Equal(symbols, Children("torneTec_EIF_CopyConfig", symbol));
         Assert.Equal(symbols, Children("torneTec_EIF_Symbol", copy));
      }

      [Fact]
      public void OccurrencesInARelocatedSegmentAreCopiedWithAStatus()
      {
         Relocated(code, 0x8000);
         // 0x1020 is 0x20 into code, so its copy is expected at 0x8020.
         IObjectBase occurrence = New("torneTec_EIF_SWModule_Occurrence", "call");
         Set(occurrence, "Address", 0x1020UL);
         Link("torneTec_EIF_SWModule_Occurrence", original, occurrence);

         IRelationAccessor relocation = Relation("torneTec_EIF_Datahandler_ACM_Occurrence_Relocated", Handle, original);
         var occurrences = relocation.Children(copy).ToList();
         Assert.Equal(occurrences, relocation.Children(copy));

         Assert.Equal(new[] { "call" }, Names(occurrences));
         Assert.Equal(0x8020UL, Get<ulong>(occurrences[0], "Address"));
         // Each copied occurrence gets one status object, which points back to the source
         // occurrence through the Orig relation.
         IObjectBase status = Children("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", occurrences[0]).Single();
         Assert.Equal("torneTec_EIF_Cfg_Status", Get<string>(status, "EntityTypeName"));
         Assert.Equal(new[] { occurrence }, Children("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrig", status));
         Assert.Equal(occurrences, Children("torneTec_EIF_SWModule_Occurrence", copy));
      }

      /// <summary>A GOT at offset (0 or 8) in its memory, which holds 8 bytes more.</summary>
      private IObjectBase RelocatedGOT(uint flags, int offset, params byte[] content)
      {
         // Code is relocated first, so GOT entries holding code addresses have a target to be
         // remapped to.
         Relocated(code, 0x8000);
         // The bytes are offset zeros, then the GOT content, then 8 - offset zeros, so the block
         // is always content.Length + 8 long; with offset 8, the GOT ends exactly at the block's
         // end.
         IObjectBase memory = Memory(0x2000, new byte[offset].Concat(content).Concat(new byte[8 - offset]).ToArray());
         Link("torneTec_EIF_Memory", original, memory);
         IObjectBase got = Segment("got", 0x2000 + (ulong)offset, (ulong)content.Length, flags);
         // The GOT keeps its offset in the move: 0x2000 + offset goes to 0x9000 + offset.
         Relocated(got, 0x9000 + (ulong)offset);

         IRelationAccessor relocation = Relation("torneTec_EIF_Datahandler_ACM_MemoryGOT_Relocated", Handle, original);
         IObjectBase gotMemory = relocation.Children(copy).Single();
         Assert.Equal(new[] { gotMemory }, relocation.Children(copy));

         // The result is chained source memory to GOT memory to GOT segment through CopyConfig,
         // the same links the merge test builds by hand.
         Assert.Equal(new[] { gotMemory }, Children("torneTec_EIF_CopyConfig", memory));
         Assert.Equal(new[] { got }, Children("torneTec_EIF_CopyConfig", gotMemory));
         Assert.Contains(gotMemory, Children("torneTec_EIF_Memory", copy));
         return gotMemory;
      }

      [Fact]
      public void GOTWordsPointingIntoARelocatedSegmentAreRemapped()
      {
         // Big-endian words: 0x00001010 is inside code and becomes 0x00008010, while 0x00005000 is
         // outside and stays.
         IObjectBase gotMemory = RelocatedGOT(GOT | BigEndian | Word, 0, 0x00, 0x00, 0x10, 0x10, 0x00, 0x00, 0x50, 0x00);

         Assert.Equal(new byte[] { 0x00, 0x00, 0x80, 0x10, 0x00, 0x00, 0x50, 0x00 }, Get<IList<byte>>(gotMemory, "Content"));
         Assert.Equal(0x9000UL, Get<ulong>(gotMemory, "Address"));
      }

      [Fact]
      public void LittleEndianHalfWordGOTIsRemapped()
      {
         // Little-endian half-words: bytes 10 10 read as 0x1010 and are written back as 0x8010,
         // that is 10 80; bytes 00 50 read as 0x5000 and stay.
         IObjectBase gotMemory = RelocatedGOT(GOT | LittleEndian | HalfWord, 0, 0x10, 0x10, 0x00, 0x50);

         Assert.Equal(new byte[] { 0x10, 0x80, 0x00, 0x50 }, Get<IList<byte>>(gotMemory, "Content"));
      }

      [Fact]
      public void GOTThatStartsInsideItsMemoryAndEndsAtItsEndIsRemappedWhole()
      {
         // With the GOT at 0x2008, both words are remapped; 0x10FC still lies below 0x1100, so it
         // becomes 0x80FC.
         IObjectBase gotMemory = RelocatedGOT(GOT | BigEndian | Word, 8, 0x00, 0x00, 0x10, 0x10, 0x00, 0x00, 0x10, 0xFC);

         Assert.Equal(new byte[] { 0x00, 0x00, 0x80, 0x10, 0x00, 0x00, 0x80, 0xFC }, Get<IList<byte>>(gotMemory, "Content"));
         // The GOT memory is placed at the GOT's own new address, 0x9008.
         Assert.Equal(0x9008UL, Get<ulong>(gotMemory, "Address"));
      }

      [Fact]
      public void MemoryMergeTakesInTheGOTAndTheCopiesInItsRange()
      {
         IObjectBase memory = Memory(0x2000, new byte[16]);
         Set(memory, "Flags", 0x100u);
         Link("torneTec_EIF_Memory", original, memory);
         // gotMemory holds the moved bytes at 0x9004, but the CopyConfig chain back to got at
         // 0x2004 puts them at offset 4 of the 0x2000 block.
         IObjectBase got = Segment("got", 0x2004, 2);
         IObjectBase gotMemory = Memory(0x9004, 0xAA, 0xBB);
         Link("torneTec_EIF_CopyConfig", memory, gotMemory);
         Link("torneTec_EIF_CopyConfig", gotMemory, got);
         // inRange starts at 0x200E, inside the 16-byte block, and runs past its end to 0x2011;
         // outside at 0x9100 is in no original block.
         IObjectBase inRange = Memory(0x200E, 0xCC, 0xDD, 0xEE);
         IObjectBase outside = Memory(0x9100, 0xFF);
         Link("torneTec_EIF_Memory", copy, gotMemory, inRange, outside);

         var merged = Relation("torneTec_EIF_Datahandler_ACM_Memory_Merge", Handle).Children(original).ToList();

         Assert.Equal(2, merged.Count);
         Assert.Equal(outside, merged[1]);
         Assert.Equal(0x2000UL, Get<ulong>(merged[0], "Address"));
         // Merged content grows to 17 bytes to take all of inRange: AA BB at offset 4 and CC DD EE
         // at offset 0xE.
         Assert.Equal(new byte[] { 0, 0, 0, 0, 0xAA, 0xBB, 0, 0, 0, 0, 0, 0, 0, 0, 0xCC, 0xDD, 0xEE }, Get<IList<byte>>(merged[0], "Content"));
         // The merged block keeps the source flags 0x100 with bit 0x2 added.
         Assert.Equal(0x102u, Get<uint>(merged[0], "Flags"));
         // The merged block is added under original after the source memory, which stays linked.
         Assert.Equal(new[] { memory, merged[0] }, Children("torneTec_EIF_Memory", original));
      }

      [Fact]
      public void MemoryWithoutCopiesInRangeStaysUnmerged()
      {
         IObjectBase memory = Memory(0x2000, 1, 2, 3, 4);
         Link("torneTec_EIF_Memory", original, memory);
         // outside begins at 0x2004, the first byte after the 4-byte block, so it falls outside
         // the block's range.
         IObjectBase outside = Memory(0x2004, 5);
         Link("torneTec_EIF_Memory", copy, outside);

         var merged = Relation("torneTec_EIF_Datahandler_ACM_Memory_Merge", Handle).Children(original);

         // With nothing to merge, the source memory comes back unchanged and outside is passed
         // through as it is.
         Assert.Equal(new[] { memory, outside }, merged);
         Assert.Equal(new[] { memory }, Children("torneTec_EIF_Memory", original));
      }
   }
}
