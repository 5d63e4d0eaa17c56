// Stand-in for the host framework TorneTec.Hbc.Data: its built-in relations (composition, filters, GUI and
// occurrence-parser handlers) and its generators, working on the stand-in model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace TorneTec.Hbc.Data
{
   internal static class BuiltIns
   {
      /// <summary>The built-in relation of that name over the relation arguments after the leading Handle, in order; null when none.</summary>
      internal static IRelationAccessor Relation(DataAspect data, string name, IList args)
      {
         List<IRelationAccessor> relations = args.Cast<object>().Skip(1).OfType<IRelationAccessor>().ToList();
         IDataAccessor<uint> flags = data.GetDataAccessor<uint>("Flags");
         IDataAccessor<bool> isDeleted = data.GetDataAccessor<bool>("IsDeleted");
         switch (name)
         {
            case "torneTec_EIF_Invalid":
               return new Invalid();
            case "torneTec_EIF_RelationChain":
               return new Chain(relations);
            case "torneTec_EIF_Concatenate":
            case "torneTec_EIF_ConcatenateDispatch":
               return new Concatenation(relations.ToArray());
            case "torneTec_EIF_Redirect":
               return new Redirect(relations[0], relations[1], relations[2], relations[3]);
            case "torneTec_EIF_Flagable":
               uint[] masks = args.OfType<uint>().ToArray();
               return new Filter(relations[0], o => (flags.GetValue(o) & masks[0]) == masks[0] && (flags.GetValue(o) & masks[1]) == 0);
            case "torneTec_EIF_Restricted":
               string[] types = args.OfType<string[]>().First();
               IDataAccessor<string> type = data.GetDataAccessor<string>("EntityTypeName");
               return new Filter(relations[0], o => types.Contains(type.GetValue(o)));
            case "torneTec_EIF_TopNodes":
               return new TopNodesOf(args.OfType<IObjectBase>().FirstOrDefault(), relations[0]);
            case "torneTec_EIF_Area":
               int at = args.IndexOf(relations[0]);
               return new Area(relations[0], (IObjectBase)args[at + 1], (IObjectBase)args[at + 2]);
            case "torneTec_EIF_GUIHandler_Objects_Visible":
               return new Filter(data.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence"), o => !isDeleted.GetValue(o));
            case "torneTec_EIF_GUIHandler_Delete":
               return new Deleter(null, isDeleted);
            case "torneTec_EIF_OccurrenceParser_Remove":
               return new Deleter(data.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence"), args.OfType<bool>().First() ? isDeleted : null);
            default:
               return null;
         }
      }

      /// <summary>No children; every change refused (the base's answers).</summary>
      private class Invalid : RelationAccessorBase
      {
         public override IEnumerable<IObjectBase> TopNodes { get { return Enumerable.Empty<IObjectBase>(); } }
         public override IEnumerable<IObjectBase> Children(IObjectBase o) { return Enumerable.Empty<IObjectBase>(); }
      }

      /// <summary>Children of children along the relations.</summary>
      private class Chain : RelationAccessorBase
      {
         private readonly List<IRelationAccessor> relations;

         internal Chain(List<IRelationAccessor> relations) { this.relations = relations; }

         public override IEnumerable<IObjectBase> TopNodes { get { return relations[0].TopNodes; } }

         public override IEnumerable<IObjectBase> Children(IObjectBase o)
         {
            IEnumerable<IObjectBase> level = new[] { o };
            foreach (IRelationAccessor relation in relations)
            {
               level = level.SelectMany(relation.Children).ToList();
            }
            return level;
         }
      }

      /// <summary>Children of each relation, in order, distinct; adds to the first, removes where held.</summary>
      private class Concatenation : RelationAccessorBase
      {
         private readonly IRelationAccessor[] relations;

         internal Concatenation(params IRelationAccessor[] relations) { this.relations = relations; }

         public override IEnumerable<IObjectBase> TopNodes { get { return relations.SelectMany(r => r.TopNodes).Distinct().ToList(); } }
         public override IEnumerable<IObjectBase> Children(IObjectBase o) { return relations.SelectMany(r => r.Children(o)).Distinct().ToList(); }
         public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return relations[0].CanAdd(eN, parent, follower); }
         public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return relations[0].Add(eN, parent, follower); }
         public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Success; }

         public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
         {
            IResult result = Result.Success;
            foreach (IRelationAccessor relation in relations)
            {
               List<IObjectBase> held = relation.Children(parent).Intersect(eN).ToList();
               if (held.Any() && !relation.Remove(held, parent).Succeeded)
               {
                  result = Result.Error;
               }
            }
            return result;
         }
      }

      /// <summary>TopNodes, Children, adding and removing each taken from its own relation.</summary>
      private class Redirect : DecoratorRelationAccessor
      {
         private readonly IRelationAccessor top;
         private readonly IRelationAccessor add;
         private readonly IRelationAccessor remove;

         internal Redirect(IRelationAccessor top, IRelationAccessor children, IRelationAccessor add, IRelationAccessor remove)
         {
            this.top = top;
            Decorated = children;
            this.add = add;
            this.remove = remove;
         }

         public override IEnumerable<IObjectBase> TopNodes { get { return top.TopNodes; } }
         public override IResult CanAdd(IEnumerable<IObjectBase> eN) { return add.CanAdd(eN); }
         public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return add.CanAdd(eN, parent, follower); }
         public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return add.Add(eN, parent, follower); }
         public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return remove.CanRemove(eN, parent); }
         public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return remove.Remove(eN, parent); }
      }

      /// <summary>The relation's objects that match; changes go to the relation.</summary>
      private class Filter : DecoratorRelationAccessor
      {
         private readonly Func<IObjectBase, bool> match;

         internal Filter(IRelationAccessor relation, Func<IObjectBase, bool> match)
         {
            Decorated = relation;
            this.match = match;
         }

         public override IEnumerable<IObjectBase> TopNodes { get { return Decorated.TopNodes.Where(match).ToList(); } }
         public override IEnumerable<IObjectBase> Children(IObjectBase o) { return Decorated.Children(o).Where(match).ToList(); }
      }

      /// <summary>TopNodes are the relation's children of one object; the rest is the relation's.</summary>
      private class TopNodesOf : DecoratorRelationAccessor
      {
         private readonly IObjectBase top;

         internal TopNodesOf(IObjectBase top, IRelationAccessor relation)
         {
            this.top = top;
            Decorated = relation;
         }

         public override IEnumerable<IObjectBase> TopNodes { get { return top == null ? Enumerable.Empty<IObjectBase>() : Decorated.Children(top); } }
      }

      /// <summary>The ordered children from the first object, itself included, up to the second, itself left out;
      /// null is an open end.</summary>
      private class Area : DecoratorRelationAccessor
      {
         private readonly IObjectBase after;
         private readonly IObjectBase before;

         internal Area(IRelationAccessor relation, IObjectBase after, IObjectBase before)
         {
            Decorated = relation;
            this.after = after;
            this.before = before;
         }

         public override IEnumerable<IObjectBase> Children(IObjectBase o)
         {
            List<IObjectBase> children = Decorated.Children(o).ToList();
            int start = Math.Max(0, children.IndexOf(after));
            int end = before == null || !children.Contains(before) ? children.Count : children.IndexOf(before);
            return children.Skip(start).Take(end - start).ToList();
         }
      }

      /// <summary>Unlinks each object from its parent (when a relation is given) and marks it deleted (when asked).</summary>
      private class Deleter : Invalid
      {
         private readonly IRelationAccessor relation;
         private readonly IDataAccessor<bool> isDeleted;

         internal Deleter(IRelationAccessor relation, IDataAccessor<bool> isDeleted)
         {
            this.relation = relation;
            this.isDeleted = isDeleted;
         }

         public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Success; }

         public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
         {
            foreach (IObjectBase o in eN.ToList())
            {
               relation?.Remove(o, parent);
               isDeleted?.SetValue(o, true);
            }
            return Result.Success;
         }
      }
   }

   /// <summary>The host's generators: memories, segments and symbols from their values, occurrences placed by
   /// the occurrence parser, and for any other type a new object or a copy of a given one.</summary>
   internal class Generator : IGenerator<IObjectBase>
   {
      private readonly DataAspect data;
      private readonly string type;

      internal Generator(DataAspect data, string type)
      {
         this.data = data;
         this.type = type;
      }

      public IObjectBase Generate(params object[] args)
      {
         ModelObject o = new ModelObject();
         if (args.Length > 0 && args[0] is ModelObject original)
         {
            foreach (KeyValuePair<(string, Type), object> value in original.Values)
            {
               o.Values[value.Key] = value.Value;
            }
            args = args.Skip(1).ToArray();
         }
         else
         {
            data.GetDataAccessor<string>("EntityTypeName").SetValue(o, type);
            switch (args.Length == 0 ? "" : type)
            {
               case "torneTec_EIF_Memory":
                  List<byte> content = new List<byte>((IEnumerable<byte>)args[1]);
                  data.GetDataAccessor<IList<byte>>("Content").SetValue(o, content);
                  args = new[] { args[0], (ulong)content.Count, args[2] };
                  break;
               case "torneTec_EIF_Segment":
               case "torneTec_EIF_Symbol":
                  data.GetDataAccessor<string>("Name").SetValue(o, (string)args[0]);
                  args = args.Skip(1).ToArray();
                  break;
            }
         }
         if (args.Length > 0)
         {
            data.GetDataAccessor<ulong>("Address").SetValue(o, Convert.ToUInt64(args[0]));
         }
         if (args.Length > 2)
         {
            data.GetDataAccessor<ulong>("Length").SetValue(o, Convert.ToUInt64(args[1]));
            data.GetDataAccessor<uint>("Flags").SetValue(o, Convert.ToUInt32(args[2]));
         }
         return o;
      }

      public IEnumerable<IObjectBase> GenerateMultiple(int count, params object[] args)
      {
         if (type == "torneTec_EIF_OccurrenceParser_OccurrenceAdder")
         {
            // (object, next opcode, parent, previous occurrence, follower): new occurrences of the object placed
            List<IObjectBase> occurrences = Enumerable.Range(0, count).Select(i => Generate(args[0])).ToList();
            data.GetRelationAccessor("torneTec_EIF_SWModule_Occurrence").Add(occurrences, (IObjectBase)args[2], (IObjectBase)args[4]);
            return occurrences;
         }
         return Enumerable.Range(0, count).Select(i => Generate(args)).ToList();
      }
   }
}
