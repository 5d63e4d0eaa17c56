// Test helper: the one stand-in host of the test run (the plug-in caches relations in statics), with the plug-in
// registered, and short ways to build a model and read it back through the host.
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.EIF.Datahandler.Dalmerex.ACM.Relations;
using torneTec.EIF.Messages.Definitions.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACM.Tests
{
   public static class Model
   {
      /// <summary>
      /// Built once, when Model is first touched, and shared by every test. Objects and links made
      /// by one test stay in the stored relations that later tests read. The assembly attribute
      /// turns off parallel runs so tests never change this one model at the same time.
      /// </summary>
      public static readonly Host StandIn = Start();
      public static DataAspect Data { get { return StandIn.Access.DataAspect; } }
      public static Container Handle { get { return StandIn.Handle; } }

      private static Host Start()
      {
         Host host = new Host();
         host.Register(typeof(Relations).Assembly);
         return host;
      }

      /// <summary>A Handle of its own, for jobs that register a Tool's relations in it.</summary>
      public static Container NewHandle()
      {
         // Fills the Handle in the same way the Host constructor fills its own. A Tool built on it
         // finds the management Access by type and the kernel Access under "DataKernel".
         Container handle = new Container("Test", "");
         handle.Add(typeof(Access), StandIn.Access);
         handle.Add("DataKernel", typeof(Access), StandIn.BaseAccess);
         return handle;
      }

      public static IObjectBase New(string type, string name = null, uint flags = 0)
      {
         // Name and Flags are always written, even when name is null and flags is 0. Reading them
         // back gives the same value as reading an object that never had them set.
         IObjectBase o = Data.GetGenerator<IObjectBase>(type).Generate();
         Set(o, "Name", name);
         Set(o, "Flags", flags);
         return o;
      }

      public static IObjectBase Segment(string name, ulong address, ulong length, uint flags = 0)
      {
         // The arguments go to the segment generator in this order: name, address, length, flags;
         // flags is passed as a uint.
         return Data.GetGenerator<IObjectBase>("torneTec_EIF_Segment").Generate(name, address, length, flags);
      }

      public static IObjectBase Memory(ulong address, params byte[] content)
      {
         // The generator gets the address, the bytes and the flags 0u, in that order.
         return Data.GetGenerator<IObjectBase>("torneTec_EIF_Memory").Generate(address, content, 0u);
      }

      public static void Link(string relation, IObjectBase parent, params IObjectBase[] children)
      {
         Data.GetRelationAccessor(relation).Add(children, parent);
      }

      public static IRelationAccessor Relation(string name, params object[] args)
      {
         // DataAspect first looks in any Container among the arguments for a relation held under
         // the name, then asks a registered provider, then falls back to a built-in or stored
         // relation.
         return Data.GetRelationAccessor(name, args.Length == 0 ? new object[] { Handle } : args);
      }

      public static List<IObjectBase> Children(string relation, IObjectBase parent)
      {
         return Relation(relation).Children(parent).ToList();
      }

      public static void Set<T>(IObjectBase o, string name, T value)
      {
         Data.GetDataAccessor<T>(name).SetValue(o, value);
      }

      public static T Get<T>(IObjectBase o, string name)
      {
         return Data.GetDataAccessor<T>(name).GetValue(o);
      }

      /// <summary>The messages posted to the application root.</summary>
      public static List<string> Messages()
      {
         // CreateObject gives the same Object for the same name for the whole run, so this list
         // keeps messages from every earlier test as well.
         return torneTec.EIF.Object.GetInterface<MessageList>(torneTec.EIF.Object.CreateObject<torneTec.EIF.Object>("torneTec.EIF.ApplRoot")).Texts;
      }

      public static string[] Names(IEnumerable<IObjectBase> objects)
      {
         // An object without a "Name" value gives null in the returned array.
         return objects.Select(o => Get<string>(o, "Name")).ToArray();
      }
   }
}
