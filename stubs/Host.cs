// Stand-in for the host framework TorneTec.Hbc.Data: one in-memory model (objects, data per name and type,
// named ordered relations), the kernel and management Access over it, the Handle container, the registration
// of a plug-in assembly by its attributes, and the lookup of relations and generators by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data.Management;

namespace TorneTec.Hbc.Data
{
   /// <summary>The stand-in host: start it, register the plug-in, then ask its Access by name.</summary>
   public class Host : IInitializationInfo
   {
      internal readonly Dictionary<string, Dictionary<IObjectBase, List<IObjectBase>>> Relations = new Dictionary<string, Dictionary<IObjectBase, List<IObjectBase>>>();
      internal readonly Dictionary<string, Func<IList, object>> RelationProviders = new Dictionary<string, Func<IList, object>>();
      internal readonly Dictionary<string, Func<IList, object>> GeneratorProviders = new Dictionary<string, Func<IList, object>>();

      /// <summary>The management Access.</summary>
      public Access Access { get; }
      /// <summary>The kernel Access.</summary>
      public Access BaseAccess { get; }
      /// <summary>Holds the management Access by type and the kernel under "DataKernel".</summary>
      public Container Handle { get; } = new Container("Handle", "ACM data handler");

      public Host()
      {
         DataAspect dataAspect = new DataAspect(this);
         Access = new Access(dataAspect);
         BaseAccess = new Access(dataAspect);
         Handle.Add(typeof(Access), Access);
         Handle.Add("DataKernel", typeof(Access), BaseAccess);
      }

      /// <summary>Registers the relation and generator providers of a plug-in assembly.</summary>
      public void Register(Assembly plugIn)
      {
         foreach (Type type in plugIn.GetTypes().Where(t => t.IsDefined(typeof(RelationAccessorAttribute)) || t.IsDefined(typeof(GeneratorAttribute))))
         {
            object instance = null;
            foreach (MethodInfo method in type.GetMethods())
            {
               string relation = method.GetCustomAttribute<RelationAccessorProviderAttribute>()?.Name;
               string generator = method.GetCustomAttribute<GeneratorProviderAttribute>()?.Name;
               if (relation == null && generator == null)
               {
                  continue;
               }
               object target = method.IsStatic ? null : (instance = instance ?? Activator.CreateInstance(type));
               Func<IList, object> provider = args => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new object[] { this, args }, null);
               if (relation != null)
               {
                  RelationProviders[relation] = provider;
               }
               else
               {
                  GeneratorProviders[generator] = provider;
               }
            }
         }
      }

      internal static string StoredName(string name)
      {
         return name.Replace("torneTec_EIF_Datahandler_", "torneTec_EIF_");
      }
   }

   /// <summary>The data aspect: relations, data and generators by name.</summary>
   public class DataAspect
   {
      private readonly Host host;

      internal DataAspect(Host host)
      {
         this.host = host;
      }

      public IRelationAccessor GetRelationAccessor(string name, params object[] args)
      {
         return GetRelationAccessor(name, (IList)args);
      }

      public IRelationAccessor GetRelationAccessor(string name, IList args)
      {
         foreach (Container container in args.OfType<Container>())
         {
            IRelationAccessor held = container.Get<IRelationAccessor>(name);
            if (held != null)
            {
               return held;
            }
         }
         if (host.RelationProviders.TryGetValue(name, out Func<IList, object> provider))
         {
            return (IRelationAccessor)provider(args);
         }
         string stored = Host.StoredName(name);
         return BuiltIns.Relation(this, stored, args) ?? new StoredRelation(host, stored);
      }

      public IDataAccessor<T> GetDataAccessor<T>(string name)
      {
         return new DataAccessor<T>(name);
      }

      public IGenerator<T> GetGenerator<T>(string name, params object[] args)
      {
         foreach (Container container in args.OfType<Container>())
         {
            IGenerator<T> held = container.Get<IGenerator<T>>(name);
            if (held != null)
            {
               return held;
            }
         }
         if (host.GeneratorProviders.TryGetValue(name, out Func<IList, object> provider))
         {
            return (IGenerator<T>)provider(args);
         }
         return (IGenerator<T>)(object)new Generator(this, Host.StoredName(name));
      }
   }

   internal class ModelObject : IObjectBase
   {
      internal readonly Dictionary<(string, Type), object> Values = new Dictionary<(string, Type), object>();
   }

   internal class DataAccessor<T> : IDataAccessor<T>
   {
      private readonly string name;

      internal DataAccessor(string name)
      {
         this.name = name;
      }

      public T GetValue(IObjectBase o)
      {
         return ((ModelObject)o).Values.TryGetValue((name, typeof(T)), out object value) ? (T)value : default(T);
      }

      public IResult SetValue(IObjectBase o, T value)
      {
         ((ModelObject)o).Values[(name, typeof(T))] = value;
         return Result.Success;
      }
   }

   /// <summary>A relation kept in the model; "XInverse" reads and writes "X" the other way round.</summary>
   internal class StoredRelation : RelationAccessorBase
   {
      private readonly Dictionary<IObjectBase, List<IObjectBase>> links;
      private readonly bool inverse;

      internal StoredRelation(Host host, string name)
      {
         inverse = name.EndsWith("Inverse");
         name = inverse ? name.Substring(0, name.Length - "Inverse".Length) : name;
         if (name == "torneTec_EIF_Configuration_Object_Copy")
         {
            name = "torneTec_EIF_Configuration_Object_Original";
            inverse = !inverse;
         }
         if (!host.Relations.TryGetValue(name, out links))
         {
            host.Relations[name] = links = new Dictionary<IObjectBase, List<IObjectBase>>();
         }
      }

      public override IEnumerable<IObjectBase> TopNodes
      {
         get
         {
            IEnumerable<IObjectBase> parents = links.Where(link => link.Value.Any()).Select(link => link.Key);
            IEnumerable<IObjectBase> children = links.Values.SelectMany(c => c).Distinct();
            return (inverse ? children.Except(parents) : parents.Except(children)).ToList();
         }
      }

      public override IEnumerable<IObjectBase> Children(IObjectBase o)
      {
         if (inverse)
         {
            return links.Where(link => link.Value.Contains(o)).Select(link => link.Key).ToList();
         }
         return o != null && links.TryGetValue(o, out List<IObjectBase> children) ? children.ToList() : new List<IObjectBase>();
      }

      public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Result.Success; }
      public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Success; }

      public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
      {
         foreach (IObjectBase o in eN.ToList())
         {
            IObjectBase from = inverse ? o : parent;
            IObjectBase to = inverse ? parent : o;
            if (!links.TryGetValue(from, out List<IObjectBase> children))
            {
               links[from] = children = new List<IObjectBase>();
            }
            children.Remove(to);
            int at = inverse || follower == null ? -1 : children.IndexOf(follower);
            children.Insert(at < 0 ? children.Count : at, to);
         }
         return Result.Success;
      }

      public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
      {
         foreach (IObjectBase o in eN.ToList())
         {
            if (links.TryGetValue(inverse ? o : parent, out List<IObjectBase> children))
            {
               children.Remove(inverse ? parent : o);
            }
         }
         return Result.Success;
      }
   }
}
