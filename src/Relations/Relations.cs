/*
 * Supplies relation accessors for the ACM data handler, one per provider key. Each public method
 * either composes accessors fetched by name from initInfo.Access.DataAspect (chains,
 * concatenations, redirects, Flagable wrappers) or constructs a dedicated accessor object from
 * initInfo.BaseAccess, initInfo.Access and args. Composed accessors are kept in static members, so
 * the first call builds them and later calls return the stored object. Some caches are single
 * fields that ignore the args of later calls; others are dictionaries keyed by args, and most of
 * those are emptied once they grow past ten entries. Several providers request other keys served
 * by this class, such as the ACM Segment, Memory, Symbol, SWModule and copy keys, so those strings
 * must stay in step.
 */
namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Linq;

   using torneTec.Common.Foundation.BasicDataStructureInterfaces;
   using torneTec.Common.Foundation.FundamentalTypes;
   using torneTec.Common.Foundation.GraphAlgorithms;
   using torneTec.EIF.Dataobject.Definitions.Application;
   using torneTec.EIF.Dataobject.Definitions.Opcode;
   using torneTec.EIF.Datahandler.Dalmerex.ACM;
   using torneTec.EIF.GUI.Definitions;
   using torneTec.EIF.Tools;
   using torneTec.EIF.Tools.Dalmerex.Base;
   using TorneTec.Hbc.Data;
   using TorneTec.Hbc.Data.Accessors;
   using TorneTec.Hbc.Data.Management;

   // Each key listed here is the same string as the RelationAccessorProvider attribute on one of
   // the methods below, so keep the two in step when a key is renamed or added.
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Memory_Merge")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Segment_Copy")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Memory_Copy")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Opcode")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Segment")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Symbol")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Memory")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Segment_Copy")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Memory_Copy")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Symbol_Copy")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application2SWModule")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Segment_Relocated")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Symbol_Relocated")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Occurrence_Relocated")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_MemoryGOT_Relocated")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Appl2TSystem")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Segment")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_OccurrenceAdder")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_ValidateObject")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_TSystem_Delete")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Application_Delete")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_SWModule_Delete")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_SWModuleOccurrence_Delete")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_dsEcu_Function_Delete")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_dsEcu_FunctionCall_Delete")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Memory")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_HasNamedChildren")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_X2TSystem")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_TSystem2OpcodeInfo")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_TSystem2OpcodeSequenceInfo")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Appl2OpcodeInfo")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Appl2OpcodeSequenceInfo")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Object_Copy")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_SWModule")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_SWModule_Occurrence")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Symbol")]
   [RelationAccessor("torneTec_EIF_Datahandler_ACM_Symbol_Copy")]
   public class Relations
   {
      // Holds the Appl2TSystem accessor after the first successful call; it stays null until a
      // call with exactly one argument arrives, and is then shared by every caller because it is
      // static.
      private static IRelationAccessor iRelApplication2TSystemRelationDefault = null;

      // Builds a Redirect accessor for args[0] whose second slot follows the inverse-application
      // relation restricted to torneTec_EIF_TSystem; the other three slots all reuse one Invalid
      // accessor.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Appl2TSystem")]
      public static IRelationAccessor Application2TSystemRelation(IInitializationInfo initInfo, IList args)
      {
         // The count is checked before the cache, so any args list that does not hold exactly one
         // item, including an empty one, throws NotSupportedException even after an accessor has
         // been stored.
         if (1 == args.Count)
         {
            // The cache is checked only against null, so the accessor built from the first call's
            // args[0] is returned for every later call, whatever args[0] holds then.
            if (null == iRelApplication2TSystemRelationDefault)
            {
               // This single Invalid accessor fills the first, third and fourth Redirect slots
               // below; only the second slot carries the restricted relation.
               IRelationAccessor idRel4Appl = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Invalid", args[0]);
               IRelationAccessor relApplicationInverse = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ApplicationInverse", args[0]);
               // Restricted wraps the inverse-application accessor together with a one-item name
               // array, torneTec_EIF_TSystem; changing the array changes what the second Redirect
               // slot passes on.
               IRelationAccessor relApplicationRestricted = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Restricted", args[0], relApplicationInverse, new string[] { "torneTec_EIF_TSystem" });
               iRelApplication2TSystemRelationDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], idRel4Appl, relApplicationRestricted, idRel4Appl, idRel4Appl);
            }
            return iRelApplication2TSystemRelationDefault;
         }
         else
         {
            throw new NotSupportedException();
         }
      }

      // Holds the X2TSystem accessor; set by the first one-argument call and returned unchanged
      // afterwards, whatever args holds then.
      private static IRelationAccessor iRelX2TSystemRelationDefault = null;

      // Same guard, caching and Redirect layout as Application2TSystemRelation, but the second
      // slot is a chain that first follows the Application relation and then the TSystem relation.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_X2TSystem")]
      public static IRelationAccessor X2TSystemRelation(IInitializationInfo initInfo, IList args)
      {
         if (1 == args.Count)
         {
            if (null == iRelX2TSystemRelationDefault)
            {
               IRelationAccessor idRel4Appl = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Invalid", args[0]);
               IRelationAccessor relApplication = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Application", args[0]);
               IRelationAccessor relTSystem = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystem", args[0]);
               // Order matters in the chain: Application comes first and TSystem second, so
               // reversing them would walk the relations the other way round.
               IRelationAccessor relTSystemChain = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain", args[0], relApplication, relTSystem);
               iRelX2TSystemRelationDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], idRel4Appl, relTSystemChain, idRel4Appl, idRel4Appl);
            }
            return iRelX2TSystemRelationDefault;
         }
         else
         {
            throw new NotSupportedException();
         }
      }

      // Cached TSystem2OpcodeInfo accessor, built once from the first call's args[0].
      private static IRelationAccessor iRelTSystem2OpcodeInfoRelationDefault = null;

      // Requires exactly one argument and throws NotSupportedException otherwise; builds a
      // ConcatenateDispatch over the direct Opcode_Info accessor and a chain that passes through
      // the TSystem inverse relation before reaching Opcode_Info.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_TSystem2OpcodeInfo")]
      public static IRelationAccessor TSystem2OpcodeInfoRelation(IInitializationInfo initInfo, IList args)
      {
         if (1 == args.Count)
         {
            if (null == iRelTSystem2OpcodeInfoRelationDefault)
            {
               IRelationAccessor relTsystemInv = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystemInverse", args[0]);
               IRelationAccessor relInfo = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Opcode_Info", args[0]);

               // relInfo is the same object in both branches: once used directly, once as the
               // second link of the chain after the TSystem inverse.
               iRelTSystem2OpcodeInfoRelationDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                  args[0],
                  relInfo,
                  initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                      args[0],
                      relTsystemInv,
                      relInfo));
            }
            return iRelTSystem2OpcodeInfoRelationDefault;
         }
         else
         {
            throw new NotSupportedException();
         }
      }


      // Cached TSystem2OpcodeSequenceInfo accessor, built once from the first call's args[0].
      private static IRelationAccessor iRelTSystem2OpcodeSequenceRelationDefault = null;

      // Identical in shape to TSystem2OpcodeInfoRelation; the only difference is that the info key
      // is Opcode_Sequence_Info instead of Opcode_Info.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_TSystem2OpcodeSequenceInfo")]
      public static IRelationAccessor TSystem2OpcodeSequenceRelation(IInitializationInfo initInfo, IList args)
      {
         if (1 == args.Count)
         {
            if (null == iRelTSystem2OpcodeSequenceRelationDefault)
            {
               IRelationAccessor relTSystemInv = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystemInverse", args[0]);
               IRelationAccessor relInfo = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Opcode_Sequence_Info", args[0]);

               iRelTSystem2OpcodeSequenceRelationDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                  args[0],
                  relInfo,
                  initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                      args[0],
                      relTSystemInv,
                      relInfo));
            }
            return iRelTSystem2OpcodeSequenceRelationDefault;
         }
         else
         {
            throw new NotSupportedException();
         }
      }

      // Cached Appl2OpcodeInfo accessor; filled on the first one-argument call and then reused for
      // every caller.
      private static IRelationAccessor iRelAppl2OpcodeInfoRelationDefault = null;

      // Requires exactly one argument. Nests two levels: an outer Concatenate pairs the direct
      // Opcode_Info accessor with a ConcatenateDispatch whose two branches are a chain through
      // TSystem and then Opcode_Info, and a chain through SWModule and then Opcode_Info.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Appl2OpcodeInfo")]
      public static IRelationAccessor Appl2OpcodeInfoRelation(IInitializationInfo initInfo, IList args)
      {
         if (1 == args.Count)
         {
            if (null == iRelAppl2OpcodeInfoRelationDefault)
            {
               IRelationAccessor relTSystem = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystem", args[0]);
               IRelationAccessor relSWModule = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule", args[0]);
               IRelationAccessor relInfo = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Opcode_Info", args[0]);

               // relInfo appears three times in this tree: as the outer first operand and as the
               // final link of both inner chains, so replacing it changes all three paths at once.
               iRelAppl2OpcodeInfoRelationDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Concatenate",
                  args[0],
                  relInfo,
                  initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                      args[0],
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                          args[0],
                          relTSystem,
                          relInfo),
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                          args[0],
                          relSWModule,
                          relInfo)));
            }
            return iRelAppl2OpcodeInfoRelationDefault;
         }
         else
         {
            throw new NotSupportedException();
         }
      }

      // Cached Appl2OpcodeSequenceInfo accessor, built once from the first call's args[0].
      private static IRelationAccessor iRelAppl2OpcodeSequenceRelationDefault = null;

      // Same nested Concatenate and ConcatenateDispatch layout as Appl2OpcodeInfoRelation, with
      // Opcode_Sequence_Info as the info key in all three places.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Appl2OpcodeSequenceInfo")]
      public static IRelationAccessor Appl2OpcodeSequenceRelation(IInitializationInfo initInfo, IList args)
      {
         if (1 == args.Count)
         {
            if (null == iRelAppl2OpcodeSequenceRelationDefault)
            {
               IRelationAccessor relTSystem = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystem", args[0]);
               IRelationAccessor relSWModule = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule", args[0]);
               IRelationAccessor relInfo = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Opcode_Sequence_Info", args[0]);

               iRelAppl2OpcodeSequenceRelationDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Concatenate",
                  args[0],
                  relInfo,
                  initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                      args[0],
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                          args[0],
                          relTSystem,
                          relInfo),
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                          args[0],
                          relSWModule,
                          relInfo)));
            }
            return iRelAppl2OpcodeSequenceRelationDefault;
         }
         else
         {
            throw new NotSupportedException();
         }
      }

      // Cached ACM SWModule accessor; the providers for Application2SWModule request it by key
      // through DataAspect.
      private static IRelationAccessor iRelSWModule = null;

      // Unlike the providers above, this one does not check the count and passes the whole args
      // list, not args[0], to Configuration_Object_Original; the first call's args decide the
      // stored accessor.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_SWModule")]
      public static IRelationAccessor SWModuleRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelSWModule)
         {
            iRelSWModule = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", args);
         }
         return iRelSWModule;
      }

      // Static, although it is filled by an instance method, so every instance of this class
      // shares one accessor.
      private static IRelationAccessor iRelSWModuleOccurrence = null;
      
      // Chains Configuration_Object_Original to SWModule_Occurrence. The chain itself gets
      // args[0], so args needs at least one item, while both inner lookups receive the whole args
      // list.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_SWModule_Occurrence")]
      public IRelationAccessor SWModuleOccurrenceRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelSWModuleOccurrence)
         {
            iRelSWModuleOccurrence = initInfo.Access.DataAspect.GetRelationAccessor(
               "torneTec_EIF_RelationChain",
               args[0],
               initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", args),
               initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Occurrence", args));
         }
         return iRelSWModuleOccurrence;
      }

      // Cached ACM Segment accessor; Application2SegmentRelation requests this key, so its shape
      // affects that provider too.
      private static IRelationAccessor iRelSegmentDefault = null;

      // Builds a Redirect whose first, third and fourth slots are the plain Segment accessor and
      // whose second slot concatenates that accessor with a Flagable-wrapped chain from the
      // original configuration object to Segment.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Segment")]
      public static IRelationAccessor SegmentRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelSegmentDefault)
         {
            // Segment receives the whole args list, while Configuration_Object_Original and the
            // composed accessors get only args[0], so args needs at least one item.
            IRelationAccessor relSegment = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Segment", args);
            IRelationAccessor relConfigObjectOrg = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", args[0]);

            // The chain goes from the original configuration object to its Segment relation, and
            // Flagable wraps it with the values 0 and 4 passed through unchanged.
            IRelationAccessor relComplementSegment =
               initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable",
               args[0],
               initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                   args[0],
                   relConfigObjectOrg,
                   relSegment),
               0u,
               4u);

            // relSegment is both the first operand here and the outer slots of the Redirect, so
            // the same Segment accessor object is shared across the whole tree.
            IRelationAccessor relCollect =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                    args[0],
                    relSegment,
                    relComplementSegment);

            iRelSegmentDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], relSegment, relCollect, relSegment, relSegment);
         }
         return iRelSegmentDefault;
      }

      // Cached ACM Segment_Copy accessor; Application2SegmentCopyRelation requests this key.
      private static IRelationAccessor iRelSegmentCopy = null;

      // Chains Configuration_Object_Copy to Segment, both built from args[0]; only the first call
      // builds it, and later calls return it regardless of args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Segment_Copy")]
      public static IRelationAccessor SegmentConfigurationRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelSegmentCopy)
         {
            iRelSegmentCopy =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain", args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Copy", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Segment", args[0])
                );
         }
         return iRelSegmentCopy;
      }

      // Cached ACM Symbol accessor; Application2SymbolRelation requests this key on every call.
      private static IRelationAccessor iRelSymbolDefault = null;

      // Same shape as SegmentRelation: a Redirect with the plain Symbol accessor in slots one,
      // three and four, and in slot two a concatenation of Symbol with a Flagable chain from the
      // original object to Symbol.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Symbol")]
      public static IRelationAccessor SymbolRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelSymbolDefault)
         {
            IRelationAccessor relSymbol = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Symbol", args);
            IRelationAccessor relConfigObjectOrg = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", args[0]);

            // Flagable here gets the values 0 and 32, unlike the 0 and 4 used for segments; the
            // numbers are passed through unchanged.
            IRelationAccessor relComplementSymbol =
               initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Flagable",
               args[0],
               initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                   args[0],
                   relConfigObjectOrg,
                   relSymbol),
               0u,
               32u);

            IRelationAccessor relCollect =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                    args[0],
                    relSymbol,
                    relComplementSymbol);

            iRelSymbolDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], relSymbol, relCollect, relSymbol, relSymbol);
         }
         return iRelSymbolDefault;
      }

      // Cached ACM Symbol_Copy accessor; Application2SymbolCopyRelation requests this key.
      private static IRelationAccessor iRelSymbolCopy = null;

      // Chains Configuration_Object_Copy to Symbol for args[0]; built once and returned to every
      // later caller.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Symbol_Copy")]
      public static IRelationAccessor SymbolCopyRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelSymbolCopy)
         {
            iRelSymbolCopy =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain", args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Copy", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Symbol", args[0])
                );
         }
         return iRelSymbolCopy;
      }

      // Cached ACM Memory accessor; Application2MemoryRelation requests this key.
      private static IRelationAccessor iRelMemoryDefault = null;

      // Same Redirect layout as SegmentRelation, but the chain from the original configuration
      // object to Memory is concatenated as it is, with no Flagable wrapper.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Memory")]
      public static IRelationAccessor MemoryRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelMemoryDefault)
         {
            // Memory receives the whole args list; the remaining lookups use args[0].
            IRelationAccessor relMemory = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", args);
            IRelationAccessor relConfigObjectOrg = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", args[0]);

            IRelationAccessor relOrgChain =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                    args[0],
                    relConfigObjectOrg,
                    relMemory);

            IRelationAccessor relCollect =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                    args[0],
                    relMemory,
                    relOrgChain);

            iRelMemoryDefault = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], relMemory, relCollect, relMemory, relMemory);
         }
         return iRelMemoryDefault;
      }


      // Cached ACM Memory_Copy accessor; Application2MemoryCopyRelation requests this key.
      private static IRelationAccessor iRelMemoryCopy = null;
      // Chains Configuration_Object_Copy to Memory for args[0]; the first call's args decide the
      // stored accessor.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Memory_Copy")]
      public static IRelationAccessor MemoryConfigurationRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelMemoryCopy)
         {
            iRelMemoryCopy =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain", args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Copy", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", args[0])
                );
         }
         return iRelMemoryCopy;
      }

      // Shared by all instances because it is static, though the provider below is an instance
      // method.
      private static IRelationAccessor iRelObjectCopy = null;

      // Fetches the Clone generator and hands it with args[0] to Configuration_Object_Copy; only
      // the first call fetches the generator, and later calls reuse the stored accessor.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Object_Copy")]
      public IRelationAccessor ObjectCopyRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelObjectCopy)
         {
            IGenerator<IObjectBase> genClone = initInfo.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Clone");
            iRelObjectCopy = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Copy", args[0], genClone);
         }
         return iRelObjectCopy;
      }

      // Static cache for the occurrence-copy accessor, shared by all instances.
      private static IRelationAccessor iRelOccurrenceCopy = null;
      // Like ObjectCopyRelation, but also passes the SWModule occurrence inverse and forward
      // accessors to Configuration_Object_Copy.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_SWModule_Occurrence_Copy")]
      public IRelationAccessor OccurrenceCopyRelation(IInitializationInfo initInfo, IList args)
      {
         if (null == iRelOccurrenceCopy)
         {
            IGenerator<IObjectBase> genClone = initInfo.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Clone");
            // The occurrence inverse and forward accessors are requested with no arguments at all,
            // unlike the other lookups in this class.
            iRelOccurrenceCopy = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Copy",
                  args[0],
                  genClone,
                  initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_OccurrenceInverse"),
                  initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Occurrence"));
         }
         return iRelOccurrenceCopy;
      }

      // Per-args cache for the Opcode provider. Entries are keyed by the args list object, so
      // matching uses that list type's Equals and GetHashCode, and this dictionary is never
      // cleared.
      private static Dictionary<IList, IRelationAccessor> iRelOpcodeRelationDB =
        new Dictionary<IList, IRelationAccessor>();

      // Builds the same Redirect shape as MemoryRelation, with Opcode in place of Memory, but
      // stores one accessor per args key instead of a single field.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Opcode")]
      public static IRelationAccessor OpcodeSequence2OpcodeRelation(IInitializationInfo initInfo, IList args)
      {
         // A null args throws here, because Dictionary rejects null keys.
         if (!iRelOpcodeRelationDB.ContainsKey(args))
         {
            // Opcode receives the whole args list; the other lookups use args[0].
            IRelationAccessor relOpcode = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode", args);
            IRelationAccessor relConfigObjectOrg = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Configuration_Object_Original", args[0]);
            IRelationAccessor relOrgChain =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                    args[0],
                    relConfigObjectOrg,
                    relOpcode);

            IRelationAccessor relCollect =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                    args[0],
                    relOpcode,
                    relOrgChain);

            IRelationAccessor relRelation = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], relOpcode, relCollect, relOpcode, relOpcode);
            // The entry is stored before the final lookup, so the return below always finds the
            // key it just added.
            iRelOpcodeRelationDB.Add(args, relRelation);
         }
         return iRelOpcodeRelationDB[args];
      }


      // Per-args cache for Application2Segment; it is dropped entirely once it holds more than ten
      // entries.
      private static Dictionary<IList, IRelationAccessor> iRelApplication2SegmentDB =
        new Dictionary<IList, IRelationAccessor>();

      // Returns a Redirect with the plain Segment accessor in slots one, three and four; the
      // second slot concatenates Segment with a chain from SWModule to the ACM Segment key served
      // by SegmentRelation.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2Segment")]
      public static IRelationAccessor Application2SegmentRelation(IInitializationInfo initInfo, IList args)
      {
         // The size check runs before the lookup. Example: with eleven distinct keys stored, the
         // twelfth call sees 11 > 10, clears all, then adds its own entry, so Count goes 11 to 0
         // to 1, and a key cached earlier is rebuilt on its next call.
         if (10 < iRelApplication2SegmentDB.Count)
         {
            iRelApplication2SegmentDB.Clear();
         }
         if (!iRelApplication2SegmentDB.ContainsKey(args))
         {
            // Segment gets the whole args list, while the SWModule link and the ACM Segment link
            // use args[0].
            IRelationAccessor relSegment = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Segment", args);
            
            // This chain starts at the torneTec_EIF_SWModule key, not
            // torneTec_EIF_Datahandler_SWModule, and ends at the composed ACM Segment accessor, so
            // the ACM Segment layout is applied after SWModule.
            IRelationAccessor fwdChain =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                    args[0],
                    initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", args[0]),
                    initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Segment", args[0]));


            IRelationAccessor relCollect =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                    args[0],
                    relSegment,
                    fwdChain);


            iRelApplication2SegmentDB.Add(args, initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], relSegment, relCollect, relSegment, relSegment));
         }
         return iRelApplication2SegmentDB[args];
      }


      // Per-args cache for Application2Memory, cleared once it holds more than ten entries.
      private static Dictionary<IList, IRelationAccessor> iRelApplication2MemoryDB =
        new Dictionary<IList, IRelationAccessor>();

      // Mirrors Application2SegmentRelation for memory: a Redirect whose second slot concatenates
      // the plain Memory accessor with a chain from SWModule to the ACM Memory key served by
      // MemoryRelation.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2Memory")]
      public static IRelationAccessor Application2MemoryRelation(IInitializationInfo initInfo, IList args)
      {
         // The same reset as in Application2SegmentRelation: eleven stored entries are all dropped
         // before this call adds its own.
         if (10 < iRelApplication2MemoryDB.Count)
         {
            iRelApplication2MemoryDB.Clear();
         }
         if (!iRelApplication2MemoryDB.ContainsKey(args))
         {
            IRelationAccessor relMemory = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", args);

            IRelationAccessor fwdChain =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                    args[0],
                    initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", args[0]),
                    initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Memory", args[0]));


            IRelationAccessor relCollect =
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_ConcatenateDispatch",
                    args[0],
                    relMemory,
                    fwdChain);

            iRelApplication2MemoryDB.Add(args, initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Redirect", args[0], relMemory, relCollect, relMemory, relMemory));
         }
         return iRelApplication2MemoryDB[args];
      }



      // Has no cache, so each call builds a new chain from Datahandler_SWModule for args[0] to the
      // ACM Symbol key for the whole args list; that key is the one SymbolRelation is registered
      // under.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2Symbol")]
      public static IRelationAccessor Application2SymbolRelation(IInitializationInfo initInfo, IList args)
      {
         IRelationAccessor relSWModule = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule", args[0]);
         IRelationAccessor relSymbol = initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Symbol", args);

         return initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                        args[0],
                        relSWModule,
                        relSymbol);
      }


      // Per-args cache for Application2Segment_Copy, cleared once it holds more than ten entries.
      private static Dictionary<IList, IRelationAccessor> iRelApplication2SegmentCopyDB =
        new Dictionary<IList, IRelationAccessor>();

      // Uses a plain Concatenate rather than a Redirect: the direct Segment accessor for args[0]
      // followed by a chain from SWModule to the ACM Segment_Copy key served by
      // SegmentConfigurationRelation.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2Segment_Copy")]
      public static IRelationAccessor Application2SegmentCopyRelation(IInitializationInfo initInfo, IList args)
      {
         // Resets at more than ten entries, as in Application2SegmentRelation, before the lookup
         // for this args.
         if (10 < iRelApplication2SegmentCopyDB.Count)
         {
            iRelApplication2SegmentCopyDB.Clear();
         }
         if (!iRelApplication2SegmentCopyDB.ContainsKey(args))
         {
            iRelApplication2SegmentCopyDB.Add(args, initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Concatenate",
                   args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Segment", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                      args[0],
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", args[0]),
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Segment_Copy", args[0]))
                  ));
         }
         return iRelApplication2SegmentCopyDB[args];
      }


      // Per-args cache for Application2Memory_Copy, cleared once it holds more than ten entries.
      private static Dictionary<IList, IRelationAccessor> iRelApplication2MemoryCopyDB =
        new Dictionary<IList, IRelationAccessor>();

      // Concatenates the direct Memory accessor with a chain from SWModule to the ACM Memory_Copy
      // key served by MemoryConfigurationRelation, all built from args[0].
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2Memory_Copy")]
      public static IRelationAccessor Application2MemoryCopyRelation(IInitializationInfo initInfo, IList args)
      {
         if (10 < iRelApplication2MemoryCopyDB.Count)
         {
            iRelApplication2MemoryCopyDB.Clear();
         }
         if (!iRelApplication2MemoryCopyDB.ContainsKey(args))
         {
            iRelApplication2MemoryCopyDB.Add(args, initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Concatenate",
                   args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                      args[0],
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", args[0]),
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Memory_Copy", args[0]))
                  ));
         }
         return iRelApplication2MemoryCopyDB[args];
      }


      // Per-args cache for Application2Symbol_Copy, cleared once it holds more than ten entries.
      private static Dictionary<IList, IRelationAccessor> iRelApplication2SymbolCopyDB =
        new Dictionary<IList, IRelationAccessor>();

      // Concatenates the direct Symbol accessor with a chain from SWModule to the ACM Symbol_Copy
      // key served by SymbolCopyRelation, all built from args[0].
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2Symbol_Copy")]
      public static IRelationAccessor Application2SymbolCopyRelation(IInitializationInfo initInfo, IList args)
      {
         if (10 < iRelApplication2SymbolCopyDB.Count)
         {
            iRelApplication2SymbolCopyDB.Clear();
         }
         if (!iRelApplication2SymbolCopyDB.ContainsKey(args))
         {
            iRelApplication2SymbolCopyDB.Add(args, initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Concatenate",
                   args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Symbol", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                      args[0],
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", args[0]),
                      initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Symbol_Copy", args[0]))
                  ));
         }
         return iRelApplication2SymbolCopyDB[args];
      }


      // Per-args cache for Application2SWModule, cleared once it holds more than ten entries.
      private static Dictionary<IList, IRelationAccessor> iRelApplication2SWModuleDB =
        new Dictionary<IList, IRelationAccessor>();

      // Stores a chain from the torneTec_EIF_SWModule key to the ACM SWModule key served by
      // SWModuleRelation; there is no concatenation or redirect around it.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application2SWModule")]
      public static IRelationAccessor Application2SWModuleRelation(IInitializationInfo initInfo, IList args)
      {
         if (10 < iRelApplication2SWModuleDB.Count)
         {
            iRelApplication2SWModuleDB.Clear();
         }
         if (!iRelApplication2SWModuleDB.ContainsKey(args))
         {
            // args[0] goes to both links, but SWModuleRelation keeps the accessor from its own
            // first call, so later values of args[0] do not change that second link.
            iRelApplication2SWModuleDB.Add(args,
                initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_RelationChain",
                   args[0],
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_SWModule", args[0]),
                   initInfo.Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_SWModule", args[0]))
                  );
         }
         return iRelApplication2SWModuleDB[args];
      }

      // Returns a new Segment_RelocatedAccessor on every call, with no caching; it receives both
      // BaseAccess and Access plus the raw args list.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Segment_Relocated")]
      public static IRelationAccessor Segment_RelocatedRelation(IInitializationInfo initInfo, IList args)
      {
         return new Segment_RelocatedAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new Symbol_RelocatedAccessor is built on each call from BaseAccess, Access and args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Symbol_Relocated")]
      public static IRelationAccessor Symbol_RelocatedRelation(IInitializationInfo initInfo, IList args)
      {
         return new Symbol_RelocatedAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new Occurrence_RelocatedAccessor is built on each call; nothing is stored in this class.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Occurrence_Relocated")]
      public static IRelationAccessor Occurrence_RelocatedRelation(IInitializationInfo initInfo, IList args)
      {
         return new Occurrence_RelocatedAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new MemoryGOT_RelocatedAccessor is built on each call from BaseAccess, Access and args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_MemoryGOT_Relocated")]
      public static IRelationAccessor MemoryGOT_RelocatedRelation(IInitializationInfo initInfo, IList args)
      {
         return new MemoryGOT_RelocatedAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new Memory_MergeAccessor is built on each call, with no caching.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Memory_Merge")]
      public static IRelationAccessor Memory_MergeRelation(IInitializationInfo initInfo, IList args)
      {
         return new Memory_MergeAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new HasNamedChildrenAccessor is built on each call from BaseAccess, Access and args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_HasNamedChildren")]
      public static IRelationAccessor HasNamedChildrenRelation(IInitializationInfo initInfo, IList args)
      {
         return new HasNamedChildrenAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // Per-args cache of OccurrenceAdder objects, cleared once it holds more than ten entries.
      private static Dictionary<IList, IRelationAccessor> iRelServiceOccurrenceAdderDB =
        new Dictionary<IList, IRelationAccessor>();

      // Keeps one OccurrenceAdder per args key, with the same reset as the Application2 providers;
      // the adder is built from args alone and gets nothing from initInfo.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_OccurrenceAdder")]
      public static IRelationAccessor ServiceOccurrenceAdder(IInitializationInfo initInfo, IList args)
      {
         if (10 < iRelServiceOccurrenceAdderDB.Count)
         {
            iRelServiceOccurrenceAdderDB.Clear();
         }
         if (!iRelServiceOccurrenceAdderDB.ContainsKey(args))
         {
            iRelServiceOccurrenceAdderDB.Add(args, new OccurrenceAdder(args));
         }
         return iRelServiceOccurrenceAdderDB[args];
      }

      // A new ValidateObjectAccessor is built on each call from BaseAccess, Access and args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_ValidateObject")]
      public static IRelationAccessor ValidateObjectRelation(IInitializationInfo initInfo, IList args)
      {
         return new ValidateObjectAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // The delete providers from here on all follow one pattern: each call builds a fresh
      // accessor from BaseAccess, Access and args, with no caching and no check on args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_TSystem_Delete")]
      public static IRelationAccessor TSystemDeleteRelation(IInitializationInfo initInfo, IList args)
      {
         return new TSystemDeleteAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_Application_Delete")]
      public static IRelationAccessor ApplicationDeleteRelation(IInitializationInfo initInfo, IList args)
      {
         return new ApplicationDeleteAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new SWModuleDeleteAccessor is built for each call.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_SWModule_Delete")]
      public static IRelationAccessor SWModuleDeleteRelation(IInitializationInfo initInfo, IList args)
      {
         return new SWModuleDeleteAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_SWModuleOccurrence_Delete")]
      public static IRelationAccessor SWModuleOccurrenceDeleteRelation(IInitializationInfo initInfo, IList args)
      {
         return new SWModuleOccurrenceDeleteAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new DSEcuFunctionDeleteAccessor is built for each call.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_dsEcu_Function_Delete")]
      public static IRelationAccessor DSEcuFunctionDeleteRelation(IInitializationInfo initInfo, IList args)
      {
         return new DSEcuFunctionDeleteAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

      // A new DSEcuFunctionCallDeleteAccessor is built for each call from BaseAccess, Access and
      // args.
      [RelationAccessorProvider("torneTec_EIF_Datahandler_ACM_dsEcu_FunctionCall_Delete")]
      public static IRelationAccessor DSEcuFunctionCallDeleteRelation(IInitializationInfo initInfo, IList args)
      {
         return new DSEcuFunctionCallDeleteAccessor(initInfo.BaseAccess, initInfo.Access, args);
      }

   }
}
