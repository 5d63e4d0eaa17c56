/*
 * Tests the licence check that an object-validation accessor runs before an add, and the delete
 * accessors for several object types. Validate wraps the occurrence relation with a find relation
 * and ValidationFlags. A Validation tag reached through the find relation makes the check refuse;
 * without one, the flags, the target's type and IsAddOnCode decide. Licence failures post to a
 * message list shared across tests, so counts are taken from the size at each test's start. The
 * delete tests expect removal to mark objects IsDeleted and show when CanRemove refuses.
 */
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.GUI.Definitions;
using Xunit;
using static ACM.Tests.Model;

namespace ACM.Tests
{
   /// <summary>The licence validation on add, and the delete accessors.</summary>
   public class ValidationAndDeleteTests
   {
      /// <summary>
      /// Every licence failure message ends with this sentence.
      /// </summary>
      private const string Support = "Please contact the Example Systems Support team (support@examplesystems.example).";
      /// <summary>
      /// The single object offered in each CanAdd call.
      /// </summary>
      private readonly IObjectBase[] added = { New("torneTec_EIF_SWModule_Occurrence") };

      private static IRelationAccessor Validate(ValidationFlags flags, IRelationAccessor find)
      {
         // Children pass through to the wrapped occurrence relation, which the first test below
         // checks.
         return Relation("torneTec_EIF_Datahandler_ACM_ValidateObject", Handle, Relation("torneTec_EIF_SWModule_Occurrence"), find, flags);
      }

      [Fact]
      public void ModuleWithValidationTagIsRefusedByTheLicenceCheckWithOneMessage()
      {
         IObjectBase module = New("torneTec_EIF_SWModule");
         IObjectBase occurrence = New("torneTec_EIF_SWModule_Occurrence");
         Link("torneTec_EIF_SWModule_Occurrence", module, occurrence);
         IObjectBase tag = New("torneTec_EIF_Tag", "Validation");
         Set(tag, "Value", "licence data");
         Link("torneTec_EIF_Tag", module, tag);
         // The find relation here is expected to lead from the occurrence to the tagged module.
         IRelationAccessor validate = Validate(ValidationFlags.CheckNothing, Relation("torneTec_EIF_SWModule_OccurrenceInverse"));
         // Messages persist across tests, so only the growth from this count is checked.
         int posted = Messages().Count;

         Assert.False(validate.CanAdd(added, occurrence, null).Succeeded);
         Assert.False(validate.CanAdd(added, occurrence, null).Succeeded);

         // The two refused adds post just one message between them.
         Assert.Equal(posted + 1, Messages().Count);
         Assert.Equal("License check failed. No license could be checked: no license server is available. " + Support, Messages().Last());
         // The refusal does not hide the module's occurrences.
         Assert.Equal(new[] { occurrence }, validate.Children(module));
      }

      [Fact]
      public void WithoutValidationTagTheFlagsDecide()
      {
         IObjectBase addOn = New("torneTec_EIF_SWModule");
         Set(addOn, "IsAddOnCode", true);
         // Using torneTec_EIF_Invalid as the find relation leaves no Validation tag to find.
         IRelationAccessor checkNothing = Validate(ValidationFlags.CheckNothing, Relation("torneTec_EIF_Invalid"));
         int posted = Messages().Count;

         // Under CheckNothing, a TSystem or plain module target passes and a Segment is refused,
         // all three without a message.
         Assert.True(checkNothing.CanAdd(added, New("torneTec_EIF_TSystem"), null).Succeeded);
         Assert.True(checkNothing.CanAdd(added, New("torneTec_EIF_SWModule"), null).Succeeded);
         Assert.False(checkNothing.CanAdd(added, New("torneTec_EIF_Segment"), null).Succeeded);
         Assert.Equal(posted, Messages().Count);
         // A module with IsAddOnCode set is refused even under CheckNothing and posts the
         // not-allowed message.
         Assert.False(checkNothing.CanAdd(added, addOn, null).Succeeded);
         Assert.Equal("License check failed. Operation is not allowed by the available license(s). " + Support, Messages().Last());
         // CheckCOPSwModule refuses the plain module that CheckNothing accepted, posting a second
         // message.
         Assert.False(Validate(ValidationFlags.CheckCOPSwModule, Relation("torneTec_EIF_Invalid")).CanAdd(added, New("torneTec_EIF_SWModule"), null).Succeeded);
         Assert.Equal(posted + 2, Messages().Count);
      }

      [Theory]
      [InlineData("torneTec_EIF_Datahandler_ACM_TSystem_Delete", "torneTec_EIF_TSystem")]
      [InlineData("torneTec_EIF_Datahandler_ACM_SWModule_Delete", "torneTec_EIF_SWModule")]
      public void DeleteMarksTheObjectDeleted(string accessor, string type)
      {
         IObjectBase o = New(type);
         IRelationAccessor delete = Relation(accessor);

         // Both checks pass for a bare object, and Remove marks it deleted.
         Assert.True(delete.CanRemove(new[] { o }, null).Succeeded);
         Assert.True(delete.Remove(o, null).Succeeded);
         Assert.True(Get<bool>(o, "IsDeleted"));
      }

      [Theory]
      [InlineData("torneTec_EIF_Datahandler_ACM_TSystem_Delete", "torneTec_EIF_TSystem")]
      [InlineData("torneTec_EIF_Datahandler_ACM_SWModule_Delete", "torneTec_EIF_SWModule")]
      public void DeleteIsRefusedForAnotherStatusesOriginalWithoutStatusOfItsOwn(string accessor, string type)
      {
         IObjectBase o = New(type);
         // o is made the original of another status while it has no status of its own.
         Link("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrig", New("torneTec_EIF_Cfg_Status"), o);
         IRelationAccessor delete = Relation(accessor);

         Assert.False(delete.CanRemove(new[] { o }, null).Succeeded);
         // Giving o its own status lifts the refusal.
         Link("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", o, New("torneTec_EIF_Cfg_Status"));
         Assert.True(delete.CanRemove(new[] { o }, null).Succeeded);
      }

      [Fact]
      public void ApplicationDeleteDeletesItsModulesAndItself()
      {
         IObjectBase application = New("torneTec_EIF_Application");
         IObjectBase[] modules = { New("torneTec_EIF_SWModule"), New("torneTec_EIF_SWModule") };
         Link("torneTec_EIF_SWModule", application, modules);

         // One Remove on the application deletes both linked modules as well as the application.
         Assert.True(Relation("torneTec_EIF_Datahandler_ACM_Application_Delete").Remove(application, null).Succeeded);

         Assert.True(modules.Append(application).All(o => Get<bool>(o, "IsDeleted")));
      }

      [Fact]
      public void SWModuleOccurrenceDeleteIsRefusedButMarksDeletedOnRemove()
      {
         IObjectBase occurrence = New("torneTec_EIF_SWModule_Occurrence");
         IRelationAccessor delete = Relation("torneTec_EIF_Datahandler_ACM_SWModuleOccurrence_Delete");

         // Check and action disagree here: CanRemove refuses, yet Remove still succeeds and marks
         // the occurrence.
         Assert.False(delete.CanRemove(new[] { occurrence }, null).Succeeded);
         Assert.True(delete.Remove(occurrence, null).Succeeded);
         Assert.True(Get<bool>(occurrence, "IsDeleted"));
      }

      [Fact]
      public void FunctionDeleteDeletesItsCallsOpcodesStatusesAndKernelEntity()
      {
         IObjectBase function = New("torneTec_EIF_dsEcu_Function");
         IObjectBase module = New("torneTec_EIF_SWModule");
         IObjectBase call = New("torneTec_EIF_dsEcuService_FunctionCall");
         // The function is an occurrence child of both a module and a function call; only the call
         // is expected to be deleted with it.
         Link("torneTec_EIF_SWModule_Occurrence", module, function);
         Link("torneTec_EIF_SWModule_Occurrence", call, function);
         IObjectBase opcode = New("torneTec_EIF_Opcode");
         Link("torneTec_EIF_Opcode", function, opcode);
         IObjectBase status = New("torneTec_EIF_Cfg_Status");
         // status points at the function as its original, and kernelEntity is the function's own
         // status.
         Link("torneTec_EIF_Cfg_StatusTodSPACE_EIF_ConfigurationEntitiesOrig", status, function);
         IObjectBase kernelEntity = New("torneTec_EIF_Cfg_Status");
         Link("torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", function, kernelEntity);
         IRelationAccessor delete = Relation("torneTec_EIF_Datahandler_ACM_dsEcu_Function_Delete");

         // CanRemove refuses while Remove still goes ahead.
         Assert.False(delete.CanRemove(new[] { function }, null).Succeeded);
         Assert.True(delete.Remove(function, null).Succeeded);

         Assert.True(Get<bool>(call, "IsDeleted"));
         Assert.False(Get<bool>(module, "IsDeleted"));
         Assert.True(Get<bool>(opcode, "IsDeleted"));
         // The status on the original side gets Status 1, while the function and its own status
         // have IsDeleted read as Bool3.
         Assert.Equal(1u, Get<uint>(status, "Status"));
         Assert.Equal(Bool3.True, Get<Bool3>(kernelEntity, "IsDeleted"));
         Assert.Equal(Bool3.True, Get<Bool3>(function, "IsDeleted"));
      }

      [Fact]
      public void FunctionCallDeleteRemovesTheCallThroughTheOccurrenceAdder()
      {
         IObjectBase module = New("torneTec_EIF_SWModule");
         IObjectBase target = New("torneTec_EIF_SWModule_Occurrence");
         Link("torneTec_EIF_SWModule_Occurrence", module, target);
         IObjectBase parent = New("torneTec_EIF_SWModule_Occurrence");
         IObjectBase call = New("torneTec_EIF_dsEcuService_FunctionCall");
         IObjectBase kept = New("torneTec_EIF_SWModule_Occurrence");
         // call sits before kept under parent and has target as its own occurrence child.
         Link("torneTec_EIF_SWModule_Occurrence", parent, call, kept);
         Link("torneTec_EIF_SWModule_Occurrence", call, target);
         IObjectBase opcode = New("torneTec_EIF_Opcode");
         Link("torneTec_EIF_Opcode_Sequence", call, opcode);
         // This accessor is built with its own fresh handle.
         IRelationAccessor delete = Relation("torneTec_EIF_Datahandler_ACM_dsEcu_FunctionCall_Delete", NewHandle());

         Assert.True(delete.CanRemove(new[] { call }, parent).Succeeded);
         Assert.True(delete.Remove(call, parent).Succeeded);

         // The call and its opcode-sequence entry are marked deleted, and the call is unlinked
         // from parent, leaving only kept.
         Assert.True(Get<bool>(opcode, "IsDeleted"));
         Assert.True(Get<bool>(call, "IsDeleted"));
         Assert.Equal(new[] { kept }, Children("torneTec_EIF_SWModule_Occurrence", parent));
      }
   }
}
