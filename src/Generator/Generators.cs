/*
 * Supplies, through the attribute-registered provider method, an opcode-sequence generator for a
 * given handle, software module and flags. It builds the generator once from the Tool for those
 * three arguments. It then keeps the generator in a small static cache keyed by the argument list,
 * so later calls with the same list reuse it.
 */
using System;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Modeling;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Management;
using torneTec.EIF.Dataobject.Definitions.SWModule.Occurrence;
using torneTec.EIF.Dataobject.Definitions.Application;
using torneTec.EIF.Dataobject.Definitions.Opcode;
using torneTec.EIF.Tools.Dalmerex.Base;
using System.Collections;
using torneTec.EIF.Datahandler.ACM;

namespace torneTec.EIF.Datahandler.ACM.Generator
{
  [Generator("torneTec_EIF_Datahandler_ACM_Opcode_Sequence")]
  public class Generators
  {
    private static Dictionary<IList, IGenerator<IObjectBase>> OpcodeSequenceGeneratorDB = new Dictionary<IList, IGenerator<IObjectBase>>();

    /// <summary>
    /// Generator for generating core specific SWModuleOccurrence-sequence. Similar to the
    /// generator dataaspect-projection.
    /// </summary>
    [GeneratorProvider("torneTec_EIF_Datahandler_ACM_Opcode_Sequence")]
    public static IGenerator<IObjectBase> OpcodeSequence(IInitializationInfo initInfo, IList args)
    {
      // The dictionary compares keys with the list object's own Equals and GetHashCode, so only a
      // list equal in that sense to a stored key is found again.
      if (!OpcodeSequenceGeneratorDB.ContainsKey(args)) // look in database
      {
        // Bounds the cache: once it holds 11 entries, the next miss empties it before adding,
        // which leaves a single entry.
        if (OpcodeSequenceGeneratorDB.Count > 10)
        {
          OpcodeSequenceGeneratorDB.Clear();
        }

        // args must hold a Container, an IObjectBase and a Container at positions 0 to 2; a value
        // of another type makes these casts throw.
        Container Handle = (Container)args[0];
        IObjectBase iObjectSWModule = (IObjectBase)args[1];
        Container Flags = (Container)args[2];

        Tool Tool = Tool.GetTool(Handle, iObjectSWModule, Flags);

        OpcodeSequenceGeneratorDB.Add(args, Tool.BaseTool.Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_Opcode_Sequence", Tool.Handle, Tool.Flags)); // add it
      }

      return OpcodeSequenceGeneratorDB[args];
    }
  }
}
