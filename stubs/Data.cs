// Stand-in for the host framework TorneTec.Hbc.Data: the interfaces, accessors, container and helper bases
// that the plug-in calls. The host itself (model, lookup, built-ins) is in Host.cs and BuiltIns.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TorneTec.Hbc.Data
{
   public interface IObjectBase { }

   public interface IResult
   {
      bool Succeeded { get; }
   }

   public interface IRelationAccessor
   {
      IEnumerable<IObjectBase> TopNodes { get; }
      IEnumerable<IObjectBase> Children(IObjectBase o);
      IResult CanAdd(IEnumerable<IObjectBase> eN);
      IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower);
      IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower);
      IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent);
      IResult Add(IObjectBase o, IObjectBase parent, IObjectBase follower);
      IResult Add(IObjectBase o, IObjectBase parent);
      IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent);
      IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent);
      IResult Remove(IObjectBase o, IObjectBase parent);
   }

   public interface IDataAccessor<T>
   {
      T GetValue(IObjectBase o);
      IResult SetValue(IObjectBase o, T value);
   }

   public interface IGenerator<T>
   {
      T Generate(params object[] args);
      IEnumerable<T> GenerateMultiple(int count, params object[] args);
   }

   public interface IAccessTransaction { }

   /// <summary>The host's access to one view of the model: its data aspect and its transactions.</summary>
   public class Access
   {
      public DataAspect DataAspect { get; }
      public TransactionAspect TransactionAspect { get; } = new TransactionAspect();

      public Access(DataAspect dataAspect)
      {
         DataAspect = dataAspect;
      }
   }

   /// <summary>Transactions are accepted and have no effect: nothing persists.</summary>
   public class TransactionAspect
   {
      private class Transaction : IAccessTransaction { }

      public IAccessTransaction StartWriteTransaction(bool readOnly) { return new Transaction(); }
      public void SwitchToWritingState(IAccessTransaction transaction) { }
      public void SwitchToReadingState(IAccessTransaction transaction) { }
      public void EndWriteTransaction(IAccessTransaction transaction) { }
   }

   /// <summary>Values held by name and type; Add replaces, Get gives the default when absent.</summary>
   public class Container
   {
      private readonly Dictionary<(string, Type), object> values = new Dictionary<(string, Type), object>();

      public Container(string name, string description) { }

      public void Add(string name, Type type, object value) { values[(name ?? "", type)] = value; }
      public void Add(Type type, object value) { Add(null, type, value); }
      public T Get<T>() { return Get<T>(""); }
      public T Get<T>(string name)
      {
         return values.TryGetValue((name, typeof(T)), out object value) ? (T)value : default(T);
      }
   }
}

namespace TorneTec.Hbc.Data.Helpers.Misc
{
   public class Result : IResult
   {
      public static readonly Result Success = new Result(true, "");
      public static readonly Result Error = new Result(false, "");

      public bool Succeeded { get; }
      public string Message { get; }

      public Result(bool succeeded, string message)
      {
         Succeeded = succeeded;
         Message = message;
      }
   }
}

namespace TorneTec.Hbc.Data.Helpers.RelationAccessor
{
   using TorneTec.Hbc.Data.Helpers.Misc;

   /// <summary>Base of a relation: the single-object and short forms forward to the list forms.</summary>
   public abstract class RelationAccessorBase : IRelationAccessor
   {
      public abstract IEnumerable<IObjectBase> TopNodes { get; }
      public abstract IEnumerable<IObjectBase> Children(IObjectBase o);

      public virtual IResult CanAdd(IEnumerable<IObjectBase> eN) { return Result.Error; }
      public virtual IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Result.Error; }
      public virtual IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Result.Error; }
      public virtual IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Error; }
      public virtual IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Error; }

      public IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Add(eN, parent, null); }
      public IResult Add(IObjectBase o, IObjectBase parent, IObjectBase follower) { return Add(new[] { o }, parent, follower); }
      public IResult Add(IObjectBase o, IObjectBase parent) { return Add(new[] { o }, parent, null); }
      public IResult Remove(IObjectBase o, IObjectBase parent) { return Remove(new[] { o }, parent); }
   }

   /// <summary>A relation whose members forward to the decorated relation unless overridden.</summary>
   public class DecoratorRelationAccessor : RelationAccessorBase
   {
      public IRelationAccessor Decorated { get; set; }

      public override IEnumerable<IObjectBase> TopNodes { get { return Decorated.TopNodes; } }
      public override IEnumerable<IObjectBase> Children(IObjectBase o) { return Decorated.Children(o); }
      public override IResult CanAdd(IEnumerable<IObjectBase> eN) { return Decorated.CanAdd(eN); }
      public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Decorated.CanAdd(eN, parent, follower); }
      public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Decorated.Add(eN, parent, follower); }
      public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Decorated.CanRemove(eN, parent); }
      public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Decorated.Remove(eN, parent); }
   }
}

namespace TorneTec.Hbc.Data.Management
{
   public interface IInitializationInfo
   {
      Access Access { get; }
      Access BaseAccess { get; }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
   public class RelationAccessorAttribute : Attribute
   {
      public RelationAccessorAttribute(string name) { }
   }

   [AttributeUsage(AttributeTargets.Method)]
   public class RelationAccessorProviderAttribute : Attribute
   {
      public string Name { get; }
      public RelationAccessorProviderAttribute(string name) { Name = name; }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
   public class GeneratorAttribute : Attribute
   {
      public GeneratorAttribute(string name) { }
   }

   [AttributeUsage(AttributeTargets.Method)]
   public class GeneratorProviderAttribute : Attribute
   {
      public string Name { get; }
      public GeneratorProviderAttribute(string name) { Name = name; }
   }
}
