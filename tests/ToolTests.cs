/*
 * Checks three accessors that share one handle container per test. The opcode-sequence generator
 * publishes the module's segments and its free code areas into the handle. The occurrence adder
 * inserts and removes occurrences among hidden ones. A filter returns a module when some
 * occurrence below it matches a regex. The Occurrence helper gives each test occurrence one
 * opcode, so opcode flags can be set per place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using Xunit;
using static ACM.Tests.Model;

namespace ACM.Tests
{
   /// <summary>The jobs that rest on the ACM Tool: opcode-sequence generator, occurrence adder, named-children filter.</summary>
   public class ToolTests
   {
      /// <summary>
      /// MADEMOVEABLE goes on an opcode's flags and SEPARATED on an occurrence's flags.
      /// </summary>
      private const uint MADEMOVEABLE = 0x8, SEPARATED = 0x10;
      /// <summary>
      /// The generator writes into this container and the adder is built with it.
      /// </summary>
      private readonly Container handle = NewHandle();
      private readonly Container flags = new Container("Flags", "");
      private readonly IObjectBase module = New("torneTec_EIF_SWModule");

      [Fact]
      public void OpcodeSequenceGeneratorSetsUpTheModulesTool()
      {
         IObjectBase application = New("torneTec_EIF_Application");
         Link("torneTec_EIF_Application", module, application);
         // freeCode spans 0x1000 to 0x2000, and the module's text segment takes 0x1400 to 0x1500
         // out of it.
         Link("torneTec_EIF_Segment", application, Segment("freeCode", 0x1000, 0x1000, 0x1001), Segment("reserved", 0x1400, 0x100, 0x1000));
         Link("torneTec_EIF_Segment", module, Segment("text", 0x1400, 0x100, 0x1000));

         IObjectBase sequence = Data.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_ACM_Opcode_Sequence", handle, module, flags).Generate();

         Assert.Equal("torneTec_EIF_Opcode_Sequence", Get<string>(sequence, "EntityTypeName"));
         // Only the module's own segments are published, not the application's.
         Assert.Equal(new[] { "text" }, Names(handle.Get<IRelationAccessor>("torneTec_EIF_Segment").TopNodes));
         var freeCode = handle.Get<Func<Dictionary<ulong, ulong>>>("FreeCodeAreasFunctor")();
         // Keys are start addresses and values are lengths: 0x1000 + 0x400 reaches text, and
         // 0x1500 + 0xB00 reaches 0x2000, the end of freeCode.
         Assert.Equal(new Dictionary<ulong, ulong> { [0x1000] = 0x400, [0x1500] = 0xB00 }, freeCode);
      }

      /// <summary>
      /// Every occurrence made here carries exactly one opcode with opcodeFlags, and it is linked
      /// under parent in call order.
      /// </summary>
      private IObjectBase Occurrence(IObjectBase parent, string name, uint flags = 0, bool deleted = false, uint opcodeFlags = 0)
      {
         IObjectBase occurrence = New("torneTec_EIF_SWModule_Occurrence", name, flags);
         Set(occurrence, "IsDeleted", deleted);
         Link("torneTec_EIF_SWModule_Occurrence", parent, occurrence);
         Link("torneTec_EIF_Opcode", occurrence, New("torneTec_EIF_Opcode", null, opcodeFlags));
         return occurrence;
      }

      private IRelationAccessor Adder()
      {
         // The adder takes the handle, the module, a visibility relation, a boolean and the flags
         // container; a shorter argument list throws, as a later test shows.
         return Relation("torneTec_EIF_Datahandler_ACM_OccurrenceAdder", handle, module,
            Relation("torneTec_EIF_GUIHandler_Objects_Visible", handle), true, flags);
      }

      [Fact]
      public void OccurrenceAdderAddsBeforeTheFollowerWhereHiddenOpcodesAreMoveable()
      {
         IObjectBase parent = New("torneTec_EIF_SWModule_Occurrence");
         IObjectBase visible = Occurrence(parent, "visible");
         IObjectBase hidden = Occurrence(parent, "hidden", deleted: true, opcodeFlags: MADEMOVEABLE);
         IObjectBase follower = Occurrence(parent, "follower");
         IObjectBase fixedParent = New("torneTec_EIF_SWModule_Occurrence");
         Occurrence(fixedParent, "visible");
         Occurrence(fixedParent, "hidden", deleted: true);
         IObjectBase fixedFollower = Occurrence(fixedParent, "follower");
         IObjectBase added = New("torneTec_EIF_SWModule_Occurrence", "added");
         IRelationAccessor adder = Adder();

         // parent and fixedParent differ only in MADEMOVEABLE on the hidden occurrence's opcode,
         // and only the moveable one accepts the add.
         Assert.True(adder.CanAdd(new[] { added }, parent, follower).Succeeded);
         var refused = (Result)adder.CanAdd(new[] { added }, fixedParent, fixedFollower);
         Assert.Equal("Cannot add occurrence because destination does not contain moveable opcodes", refused.Message);

         Assert.True(adder.Add(added, parent, follower).Succeeded);
         // added lands directly before the follower, after the hidden occurrence.
         Assert.Equal(new[] { "visible", "hidden", "added", "follower" }, Names(Children("torneTec_EIF_SWModule_Occurrence", parent)));

         IObjectBase placed = Children("torneTec_EIF_SWModule_Occurrence", parent)[2];
         // Removing unlinks the occurrence and marks it deleted rather than dropping it.
         Assert.True(adder.Remove(placed, parent).Succeeded);
         Assert.Equal(new[] { visible, hidden, follower }, Children("torneTec_EIF_SWModule_Occurrence", parent));
         Assert.True(Get<bool>(placed, "IsDeleted"));

         IObjectBase padded = New("torneTec_EIF_SWModule_Occurrence");
         Occurrence(padded, "ReadSensors");
         Occurrence(padded, "Pad_A", deleted: true);
         IObjectBase padB = Occurrence(padded, "Pad_B", deleted: true);
         Occurrence(padded, "Actuate");
         Occurrence(padded, "Log");
         // Here the given follower is itself the hidden Pad_B, and Probe is expected after it,
         // just before the next visible occurrence, Actuate.
         Assert.True(adder.Add(New("torneTec_EIF_SWModule_Occurrence", "Probe"), padded, padB).Succeeded);
         Assert.Equal(new[] { "ReadSensors", "Pad_A", "Pad_B", "Probe", "Actuate", "Log" }, Names(Children("torneTec_EIF_SWModule_Occurrence", padded)));
      }

      [Fact]
      public void OccurrenceAdderRefusesToAddBesideASeparatedOccurrenceWithoutFollower()
      {
         IObjectBase parent = New("torneTec_EIF_SWModule_Occurrence");
         Occurrence(parent, "visible");
         Occurrence(parent, "separated", SEPARATED);

         // With no follower and a SEPARATED last occurrence, Add fails and the children stay as
         // they were.
         Assert.False(Adder().Add(New("torneTec_EIF_SWModule_Occurrence"), parent).Succeeded);
         Assert.Equal(new[] { "visible", "separated" }, Names(Children("torneTec_EIF_SWModule_Occurrence", parent)));
      }

      [Fact]
      public void OccurrenceAdderRefusesAnotherArgumentList()
      {
         Assert.Throws<NotSupportedException>(() => Relation("torneTec_EIF_Datahandler_ACM_OccurrenceAdder", handle, module));
      }

      [Fact]
      public void HasNamedChildrenGivesTheModuleWhenAnOccurrenceBelowMatches()
      {
         IObjectBase other = New("torneTec_EIF_SWModule");
         // Calc_Main sits two levels below module, under Init, so the match has to look past
         // direct children; other has only Init.
         Occurrence(Occurrence(module, "Init"), "Calc_Main");
         Occurrence(other, "Init");

         // On a match the filter gives the module itself as its only child, and otherwise nothing.
         Assert.Equal(new[] { module }, Relation("torneTec_EIF_Datahandler_ACM_HasNamedChildren", handle, new Regex("^Calc")).Children(module));
         Assert.Empty(Relation("torneTec_EIF_Datahandler_ACM_HasNamedChildren", handle, new Regex("^Calc")).Children(other));
      }
   }
}
