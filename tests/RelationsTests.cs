/*
 * Checks the relations the registered plug-in composes from stored ones: finding the target system
 * from an application or a module, the opcode infos gathered for a target system and for an
 * application, a module's content merged with its original's, the copy relations read from an
 * original towards its copies, and application-wide collections. xUnit builds a fresh instance for
 * each test, so these three objects and their links are new every time. The shared host still
 * keeps the objects of earlier tests.
 */
using System.Linq;
using TorneTec.Hbc.Data;
using Xunit;
using static ACM.Tests.Model;

namespace ACM.Tests
{
   /// <summary>The composed navigation and collection relations of Relations.cs.</summary>
   public class RelationsTests
   {
      private readonly IObjectBase application = New("torneTec_EIF_Application", "Appl");
      private readonly IObjectBase tSystem = New("torneTec_EIF_TSystem", "TSys");
      private readonly IObjectBase module = New("torneTec_EIF_SWModule", "Module");

      public RelationsTests()
      {
         // Links in both directions: the application hangs under the target system and under the
         // module, and the target system and the module hang under the application.
         Link("torneTec_EIF_Application", tSystem, application);
         Link("torneTec_EIF_Application", module, application);
         Link("torneTec_EIF_TSystem", application, tSystem);
         Link("torneTec_EIF_SWModule", application, module);
      }

      [Fact]
      public void TSystemNavigation()
      {
         Assert.Equal(new[] { tSystem }, Children("torneTec_EIF_Datahandler_ACM_Appl2TSystem", application));
         // The module reaches the target system only through the links set up in the constructor.
         Assert.Equal(new[] { tSystem }, Children("torneTec_EIF_Datahandler_ACM_X2TSystem", module));
      }

      [Fact]
      public void Appl2TSystemRefusesAdd()
      {
         IRelationAccessor relation = Relation("torneTec_EIF_Datahandler_ACM_Appl2TSystem");
         IObjectBase other = New("torneTec_EIF_TSystem");

         // The test expects Add to fail and the relation to keep exactly its one target system.
         Assert.False(relation.Add(other, application).Succeeded);
         Assert.Equal(new[] { tSystem }, relation.Children(application));
      }

      [Fact]
      public void OpcodeInfosOfTSystemAndApplication()
      {
         foreach (string info in new[] { "Info", "Sequence_Info" })
         {
            foreach (IObjectBase owner in new[] { application, tSystem, module })
            {
               // Each owner gets one info of each kind, named after it; for example, the target
               // system gets "TSys.Info" and "TSys.Sequence_Info".
               Link("torneTec_EIF_Opcode_" + info, owner, New("torneTec_EIF_Opcode_" + info, Get<string>(owner, "Name") + "." + info));
            }
         }

         // For the target system the expected order is its own info, then the application's; the
         // module's info is left out. For the application the order is its own, then the target
         // system's, then the module's.
         Assert.Equal(new[] { "TSys.Info", "Appl.Info" }, Names(Children("torneTec_EIF_Datahandler_ACM_TSystem2OpcodeInfo", tSystem)));
         Assert.Equal(new[] { "TSys.Sequence_Info", "Appl.Sequence_Info" }, Names(Children("torneTec_EIF_Datahandler_ACM_TSystem2OpcodeSequenceInfo", tSystem)));
         Assert.Equal(new[] { "Appl.Info", "TSys.Info", "Module.Info" }, Names(Children("torneTec_EIF_Datahandler_ACM_Appl2OpcodeInfo", application)));
         Assert.Equal(new[] { "Appl.Sequence_Info", "TSys.Sequence_Info", "Module.Sequence_Info" }, Names(Children("torneTec_EIF_Datahandler_ACM_Appl2OpcodeSequenceInfo", application)));
      }

      [Fact]
      public void ModuleContentTakesTheOriginalsExceptFlaggedSegmentsAndSymbols()
      {
         IObjectBase original = New("torneTec_EIF_SWModule");
         // The module is linked to an original through Configuration_Object_Original; most of the
         // expected content below comes from that original.
         Link("torneTec_EIF_Configuration_Object_Original", module, original);
         Link("torneTec_EIF_Segment", module, Segment("own", 0x100, 0x10));
         // Flags 4 on this segment should drop it. On symbols, flags 4 is kept and flags 32 is
         // dropped, so the excluding flag differs between the two kinds.
         Link("torneTec_EIF_Segment", original, Segment("kept", 0x200, 0x10), Segment("flagged4", 0x300, 0x10, 4));
         Link("torneTec_EIF_Symbol", module, New("torneTec_EIF_Symbol", "ownSymbol"));
         Link("torneTec_EIF_Symbol", original, New("torneTec_EIF_Symbol", "keptSymbol", 4), New("torneTec_EIF_Symbol", "flagged32", 32));
         Link("torneTec_EIF_Memory", module, New("torneTec_EIF_Memory", "ownMemory"));
         Link("torneTec_EIF_Memory", original, New("torneTec_EIF_Memory", "originalMemory"));
         IObjectBase occurrence = New("torneTec_EIF_SWModule_Occurrence", "occurrence");
         Link("torneTec_EIF_SWModule_Occurrence", original, occurrence);
         IObjectBase originalOccurrence = New("torneTec_EIF_SWModule_Occurrence");
         Link("torneTec_EIF_Configuration_Object_Original", occurrence, originalOccurrence);
         Link("torneTec_EIF_Opcode", occurrence, New("torneTec_EIF_Opcode", "ownOpcode"));
         Link("torneTec_EIF_Opcode", originalOccurrence, New("torneTec_EIF_Opcode", "originalOpcode"));

         Assert.Equal(new[] { original }, Children("torneTec_EIF_Datahandler_ACM_SWModule", module));
         // The occurrence hangs under the original, not the module, yet the module is expected to
         // list it.
         Assert.Equal(new[] { occurrence }, Children("torneTec_EIF_Datahandler_ACM_SWModule_Occurrence", module));
         Assert.Equal(new[] { "own", "kept" }, Names(Children("torneTec_EIF_Datahandler_ACM_Segment", module)));
         Assert.Equal(new[] { "ownSymbol", "keptSymbol" }, Names(Children("torneTec_EIF_Datahandler_ACM_Symbol", module)));
         // Memory is expected to have no filter: the module's own memory comes first, then all of
         // the original's.
         Assert.Equal(new[] { "ownMemory", "originalMemory" }, Names(Children("torneTec_EIF_Datahandler_ACM_Memory", module)));
         // An occurrence's opcodes are expected to be its own followed by those of its own
         // original occurrence.
         Assert.Equal(new[] { "ownOpcode", "originalOpcode" }, Names(Children("torneTec_EIF_Datahandler_ACM_Opcode", occurrence)));
      }

      [Fact]
      public void ConfigurationCopies()
      {
         IObjectBase copy = New("torneTec_EIF_SWModule");
         // Here the module is the original and copy points to it. The _Copy relations are expected
         // to lead from the module to the copy's content.
         Link("torneTec_EIF_Configuration_Object_Original", copy, module);
         Link("torneTec_EIF_Segment", copy, Segment("copySegment", 0x100, 0x10));
         Link("torneTec_EIF_Symbol", copy, New("torneTec_EIF_Symbol", "copySymbol"));
         Link("torneTec_EIF_Memory", copy, New("torneTec_EIF_Memory", "copyMemory"));
         IObjectBase occurrence = New("torneTec_EIF_SWModule_Occurrence");
         IObjectBase occurrenceCopy = New("torneTec_EIF_SWModule_Occurrence");
         Link("torneTec_EIF_Configuration_Object_Original", occurrenceCopy, occurrence);

         Assert.Equal(new[] { "copySegment" }, Names(Children("torneTec_EIF_Datahandler_ACM_Segment_Copy", module)));
         Assert.Equal(new[] { "copySymbol" }, Names(Children("torneTec_EIF_Datahandler_ACM_Symbol_Copy", module)));
         Assert.Equal(new[] { "copyMemory" }, Names(Children("torneTec_EIF_Datahandler_ACM_Memory_Copy", module)));
         Assert.Equal(new[] { copy }, Children("torneTec_EIF_Datahandler_ACM_Object_Copy", module));
         // The same holds one level down: from an occurrence to the occurrence that names it as
         // its original.
         Assert.Equal(new[] { occurrenceCopy }, Children("torneTec_EIF_Datahandler_ACM_SWModule_Occurrence_Copy", occurrence));
      }

      [Fact]
      public void ApplicationCollections()
      {
         IObjectBase original = New("torneTec_EIF_SWModule");
         IObjectBase copy = New("torneTec_EIF_SWModule");
         Link("torneTec_EIF_Configuration_Object_Original", module, original);
         // The module now has both an original and a copy, and only the module itself is linked to
         // the application (in the constructor).
         Link("torneTec_EIF_Configuration_Object_Original", copy, module);
         Link("torneTec_EIF_Segment", application, Segment("applSegment", 0x100, 0x10));
         Link("torneTec_EIF_Memory", application, New("torneTec_EIF_Memory", "applMemory"));
         foreach (IObjectBase owner in new[] { module, copy })
         {
            string name = owner == module ? "module" : "copy";
            Link("torneTec_EIF_Segment", owner, Segment(name + "Segment", 0x200, 0x10));
            Link("torneTec_EIF_Memory", owner, New("torneTec_EIF_Memory", name + "Memory"));
            Link("torneTec_EIF_Symbol", owner, New("torneTec_EIF_Symbol", name + "Symbol"));
         }

         // Memory and symbols are expected from the application and the module, never from the
         // copy. Application2SWModule is expected to give the module's original rather than the
         // module.
         Assert.Equal(new[] { "applMemory", "moduleMemory" }, Names(Children("torneTec_EIF_Datahandler_ACM_Application2Memory", application)));
         Assert.Equal(new[] { "moduleSymbol" }, Names(Children("torneTec_EIF_Datahandler_ACM_Application2Symbol", application)));
         Assert.Equal(new[] { original }, Children("torneTec_EIF_Datahandler_ACM_Application2SWModule", application));
         // The _Copy collections are expected to take the application's own items plus the copy's,
         // skipping the module's.
         Assert.Equal(new[] { "applSegment", "copySegment" }, Names(Children("torneTec_EIF_Datahandler_ACM_Application2Segment_Copy", application)));
         Assert.Equal(new[] { "applMemory", "copyMemory" }, Names(Children("torneTec_EIF_Datahandler_ACM_Application2Memory_Copy", application)));
         Assert.Equal(new[] { "copySymbol" }, Names(Children("torneTec_EIF_Datahandler_ACM_Application2Symbol_Copy", application)));
      }
   }
}
