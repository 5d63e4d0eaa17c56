// Stand-in for the host tool's own libraries (torneTec.EIF.*, torneTec.Common.*): the tools, data-object
// definitions, messages and the licence-server client that the plug-in calls. The licence client always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;

namespace torneTec.EIF
{
   using torneTec.EIF.Messages.Definitions.Interfaces;

   /// <summary>A named tool object; "torneTec.EIF.ApplRoot" is the application root, holding the messages.</summary>
   public class Object
   {
      private static readonly Dictionary<string, Object> objects = new Dictionary<string, Object>();
      private readonly object[] interfaces = { new MessageList() };

      public static T CreateObject<T>(string name)
      {
         if (!objects.TryGetValue(name, out Object o))
         {
            objects[name] = o = new Object();
         }
         return (T)(object)o;
      }

      public static T GetInterface<T>(Object o)
      {
         return o.interfaces.OfType<T>().FirstOrDefault();
      }
   }
}

namespace torneTec.EIF.Messages.Definitions
{
   public enum MessageType { Error }
}

namespace torneTec.EIF.Messages.Definitions.Interfaces
{
   public interface IFMessages
   {
      void AddMessage(MessageType type, string source, object context, string format, params object[] args);
   }

   /// <summary>Keeps each message, formatted.</summary>
   public class MessageList : IFMessages
   {
      public List<string> Texts { get; } = new List<string>();

      public void AddMessage(MessageType type, string source, object context, string format, params object[] args)
      {
         Texts.Add(string.Format(format, args));
      }
   }
}

namespace torneTec.EIF.GUI.Definitions
{
   public enum ValidationFlags { CheckNothing, CheckCOPSwModule }
}

namespace torneTec.EIF.Dataobject.Definitions
{
   public class Segment
   {
      [System.Flags]
      public enum Flags : uint { Flash = 0x2, SegmentRelocatedGOT = 0x8, SegmentBigEndian = 0x10, SegmentLittleEndian = 0x40, SegmentWordSize = 0x80, SegmentHalfwordSize = 0x100 }
   }

   public class Symbol
   {
      public enum Flags : uint { }
   }
}

namespace torneTec.EIF.Dataobject.Definitions.Memory
{
   [System.Flags]
   public enum Flags : uint { HBPCopy = 0x2 }
}

namespace torneTec.EIF.Dataobject.Definitions.Opcode
{
   [System.Flags]
   public enum Flags : uint { UserDefinedMOVEABLE = 0x2, MADEMOVEABLE = 0x8 }
}

namespace torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence
{
   [System.Flags]
   public enum Flags : uint { Inserted = 0x2, MADEMOVEABLE = 0x8, SEPARATED = 0x10, SEPARATEBY = 0x40 }
}

namespace torneTec.EIF.Tools
{
   public static class ArgumentParser
   {
      /// <summary>Index of the first schema whose length and types fit the arguments (null fits a reference type), else -1.</summary>
      public static int CheckArgumentSchema(IList args, Type[][] schemas)
      {
         for (int i = 0; i < schemas.Length; i++)
         {
            if (schemas[i].Length == args.Count
               && schemas[i].Select((type, at) => args[at] == null ? !type.IsValueType : type.IsInstanceOfType(args[at])).All(fits => fits))
            {
               return i;
            }
         }
         return -1;
      }
   }
}

namespace torneTec.EIF.Tools.Base
{
   /// <summary>A tool's access to the model through its Handle.</summary>
   public class Tool
   {
      public readonly Container Handle;
      public readonly Container Flags;
      public readonly Access Access;
      public readonly Access BaseAccess;
      public readonly IDataAccessor<uint> iDatFlags;

      public Tool(Container Handle, Container Flags)
      {
         this.Handle = Handle;
         this.Flags = Flags;
         Access = Handle.Get<Access>();
         BaseAccess = Handle.Get<Access>("DataKernel");
         iDatFlags = Access.DataAspect.GetDataAccessor<uint>("Flags");
      }
   }
}

namespace torneTec.EIF.Tools.Application
{
   public class ToolApplication
   {
      private readonly IDataAccessor<ulong> datAddress;
      private readonly IDataAccessor<ulong> datLength;
      private readonly List<object> segmentLists;

      public ToolApplication(Access access, List<object> segmentLists)
      {
         datAddress = access.DataAspect.GetDataAccessor<ulong>("Address");
         datLength = access.DataAspect.GetDataAccessor<ulong>("Length");
         this.segmentLists = segmentLists;
      }

      /// <summary>The address ranges of the first list's segments less those of the second's: start -> length, ascending.</summary>
      public Dictionary<ulong, ulong> GetFreeSpaces()
      {
         List<(ulong Start, ulong End)> free = Ranges(0);
         foreach ((ulong Start, ulong End) used in Ranges(1))
         {
            free = free.SelectMany(f => new[] { (f.Start, Math.Min(f.End, used.Start)), (Math.Max(f.Start, used.End), f.End) })
               .Where(f => f.Item1 < f.Item2).ToList();
         }
         Dictionary<ulong, ulong> spaces = new Dictionary<ulong, ulong>();
         foreach ((ulong Start, ulong End) f in free.OrderBy(f => f.Start))
         {
            spaces[f.Start] = f.End - f.Start;
         }
         return spaces;
      }

      private List<(ulong Start, ulong End)> Ranges(int list)
      {
         return ((IEnumerable<IObjectBase>)segmentLists[list])
            .Select(s => (datAddress.GetValue(s), datAddress.GetValue(s) + datLength.GetValue(s))).ToList();
      }
   }
}

namespace torneTec.EIF.Tools.Dataaspect
{
   public static class BitHandler
   {
      /// <summary>Byte order of the data: Unchanged is little-endian, ConvertEndian big-endian.</summary>
      public enum Flags { Unchanged = 1, ConvertEndian = 2 }

      /// <summary>The target with the source written over it from offset <paramref name="at"/>, extended where needed.</summary>
      public static IEnumerable<byte> MergeLists(IList<byte> target, IList<byte> source, uint at)
      {
         List<byte> merged = new List<byte>(target);
         merged.AddRange(new byte[Math.Max(0, (int)at + source.Count - merged.Count)]);
         for (int i = 0; i < source.Count; i++)
         {
            merged[(int)at + i] = source[i];
         }
         return merged;
      }

      /// <summary>Reads the unsigned value of <paramref name="bitWidth"/> bits at a byte index and bit offset.</summary>
      public static ulong ConvertValueU(IList<byte> data, uint byteIndex, uint bitOffset, uint bitWidth, Flags flags)
      {
         int count = (int)((bitOffset + bitWidth + 7) / 8);
         ulong value = 0;
         for (int i = 0; i < count; i++)
         {
            value = (value << 8) | data[(int)byteIndex + (flags == Flags.ConvertEndian ? i : count - 1 - i)];
         }
         return (value >> (int)bitOffset) & Mask(bitWidth);
      }

      /// <summary>Writes the unsigned value of <paramref name="bitWidth"/> bits at a byte index and bit offset.</summary>
      public static List<byte> ConvertValueU(ulong value, uint byteIndex, uint bitOffset, uint bitWidth, Flags flags)
      {
         int count = (int)((bitOffset + bitWidth + 7) / 8);
         ulong shifted = (value & Mask(bitWidth)) << (int)bitOffset;
         List<byte> bytes = new List<byte>(new byte[byteIndex]);
         for (int i = 0; i < count; i++)
         {
            bytes.Add((byte)(shifted >> (8 * (flags == Flags.ConvertEndian ? count - 1 - i : i))));
         }
         return bytes;
      }

      private static ulong Mask(uint bitWidth)
      {
         return bitWidth >= 64 ? ulong.MaxValue : (1UL << (int)bitWidth) - 1;
      }
   }
}

namespace torneTec.Common.Foundation.GraphAlgorithms
{
   public static class FindNodes
   {
      /// <summary>Depth-first over the relation from the start nodes' children: the first node that matches.</summary>
      public static bool FindOne<T>(out T found, IRelationAccessor relation, IEnumerable<T> startNodes, Func<T, bool> match) where T : IObjectBase
      {
         Stack<IObjectBase> open = new Stack<IObjectBase>(startNodes.SelectMany(s => relation.Children(s)).Reverse());
         HashSet<IObjectBase> seen = new HashSet<IObjectBase>();
         while (open.Count > 0)
         {
            IObjectBase node = open.Pop();
            if (seen.Add(node) && match((T)node))
            {
               found = (T)node;
               return true;
            }
            foreach (IObjectBase child in relation.Children(node).Reverse())
            {
               open.Push(child);
            }
         }
         found = default(T);
         return false;
      }
   }
}

namespace torneTec.Common.Foundation.FundamentalTypes
{
   public enum Bool3 { False, True, Undefined }
}

namespace torneTec.Common.DSSecureInit
{
   /// <summary>Stand-in for the licence-server client. No licence server can be reached from here, so every
   /// check is refused: there is no key, setting or switch that passes it.</summary>
   public class DSCSecureInit4
   {
      /// <summary>Takes the licence data to check.</summary>
      public void DS4656(List<string> data, int index) { }

      /// <summary>Runs the check; without a licence server nothing can be checked.</summary>
      public void DS9835() { }

      /// <summary>Overall error code of the last check: never 0 (ok).</summary>
      public int DS5901() { return 1; }

      /// <summary>The overall error text.</summary>
      public string DS0133() { return "License check failed.\nNo license could be checked: no license server is available."; }
   }
}

// Namespaces the plug-in imports and uses nothing from.
namespace torneTec.Common.Foundation.BasicDataStructureInterfaces { internal class Imported { } }
namespace torneTec.EIF.Dataobject.Definitions.Application { internal class Imported { } }
namespace torneTec.EIF.Dataobject.Definitions.CheckTypes { internal class Imported { } }
namespace torneTec.EIF.Tools.Dalmerex.Base { internal class Imported { } }
namespace TorneTec.Hbc.Data.Accessors { internal class Imported { } }
namespace TorneTec.Hbc.Data.Modeling { internal class Imported { } }
namespace TorneTec.Hbc.Data.Helpers.Generation { internal class Imported { } }
