// Does the host's part: starts the stand-in host, registers the ACM plug-in, builds an application with its own
// free segment and two software modules of two segments each, and prints the application's segments as the
// plug-in computes them.
using System;
using TorneTec.Hbc.Data;
using torneTec.EIF.Datahandler.Dalmerex.ACM.Relations;

Host host = new Host();
host.Register(typeof(Relations).Assembly);
DataAspect data = host.Access.DataAspect;
IGenerator<IObjectBase> newSegment = data.GetGenerator<IObjectBase>("torneTec_EIF_Segment");
IRelationAccessor segments = data.GetRelationAccessor("torneTec_EIF_Segment");

IObjectBase application = data.GetGenerator<IObjectBase>("torneTec_EIF_Application").Generate();
segments.Add(newSegment.Generate("FreeRAM", 0x40000000UL, 0x8000UL, 0x2001u), application);
foreach ((string name, ulong address) in new[] { ("ModuleA", 0x1000UL), ("ModuleB", 0x4000UL) })
{
   IObjectBase module = data.GetGenerator<IObjectBase>("torneTec_EIF_SWModule").Generate();
   data.GetRelationAccessor("torneTec_EIF_SWModule").Add(module, application);
   segments.Add(newSegment.Generate(name + ".text", address, 0x800UL, 0x1000u), module);
   segments.Add(newSegment.Generate(name + ".data", 0x40008000UL + address, 0x100UL, 0x2000u), module);
}

IDataAccessor<string> datName = data.GetDataAccessor<string>("Name");
IDataAccessor<ulong> datAddress = data.GetDataAccessor<ulong>("Address");
foreach (IObjectBase segment in data.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Application2Segment", host.Handle).Children(application))
{
   Console.WriteLine($"{datName.GetValue(segment),-12} 0x{datAddress.GetValue(segment):X8}");
}
