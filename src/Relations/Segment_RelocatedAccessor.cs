using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

using torneTec.EIF.Tools;
using torneTec.EIF.Dataobject.Definitions;
using torneTec.EIF.Tools.Application;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Datahandler.Dalmerex.ACM.Properties;

namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
  /// <summary>
  /// Copies a list of original segments to another memory address
  /// </summary>
  public class Segment_RelocatedAccessor : RelationAccessorBase
  {
    private Access dataKernel;
    private Access dataManagement;

    // Data accessors
    private IEnumerable<IObjectBase> OriginalSegmentsToRelocate;
    private IEnumerable<IObjectBase> FreeSegments;
    private IEnumerable<IObjectBase> RelocatedSegments;

    private IGenerator<IObjectBase> iGenSegment;
    private IRelationAccessor       iRelSegment;
    private IRelationAccessor       iRelCopyConfig;
    
    private IDataAccessor<string>   datName;
    private IDataAccessor<ulong>    datAddress;
    private IDataAccessor<ulong>    datLength;
    private IDataAccessor<uint>     datFlags;

    // Free memory of this accessor's free and relocated segments, start -> length.
    private Dictionary<ulong, ulong> freeMemory;

    // Segments already relocated for each software module
    private Dictionary<IObjectBase, List<IObjectBase>> GeneratedForModule = new Dictionary<IObjectBase, List<IObjectBase>>();

    readonly Type[][] ArgumentSchema = new Type[][] 
    {
        new Type[] 
        { 
            typeof(Container),                    // Experiment data object
            typeof(IEnumerable<IObjectBase>),     // List of segments to relocate
            typeof(IEnumerable<IObjectBase>),     // List of free memory segments
            typeof(IEnumerable<IObjectBase>),     // List of newly relocated segments
        },
    };

    /// <summary>
    /// Constructs the accessor with the specified arguments.
    /// </summary>
    /// <param name="args">A list of optional constructor arguments.</param>
    /// <param name="kernel">The kernel access.</param>
    /// <param name="dataManagement">The management model access.</param>
    public Segment_RelocatedAccessor(Access kernel, Access dataManagement, IList args)
      : base()
    {
      this.dataKernel = kernel;
      this.dataManagement = dataManagement;

      int schema = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);

      switch (schema)
      {
        case 0:
          InitMembers((Container)args[0],
                      (IEnumerable<IObjectBase>)args[1],
                      (IEnumerable<IObjectBase>)args[2],
                      (IEnumerable<IObjectBase>)args[3]);
          break;
        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// 
    /// Initializes the members: Create element accessor for each element.
    /// </summary>
    private void InitMembers(Container Handle,
                             IEnumerable<IObjectBase> originalSegmentsToRelocate,
                             IEnumerable<IObjectBase> freeSegments,
                             IEnumerable<IObjectBase> relocatedSegments)
    {
      iGenSegment     = dataManagement.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Segment", Handle);
      iRelSegment     = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Segment", Handle);
      iRelCopyConfig  = dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_CopyConfig", Handle);

      datName     = dataManagement.DataAspect.GetDataAccessor<string>("Name");
      datAddress  = dataManagement.DataAspect.GetDataAccessor<ulong>("Address");
      datLength   = dataManagement.DataAspect.GetDataAccessor<ulong>("Length");
      datFlags    = dataManagement.DataAspect.GetDataAccessor<uint>("Flags");

      // Sort the segments according to the memory address
      this.OriginalSegmentsToRelocate = originalSegmentsToRelocate.OrderBy(obj => datAddress.GetValue(obj));
      this.FreeSegments = freeSegments.OrderBy(obj => datAddress.GetValue(obj));
      this.RelocatedSegments = relocatedSegments.OrderBy(obj => datAddress.GetValue(obj));

      // The free spaces are computed once, here, from the free and already relocated segments.
      ToolApplication ta = new ToolApplication(dataManagement, new List<object>() { this.FreeSegments, this.RelocatedSegments });

      freeMemory = ta.GetFreeSpaces();
    }
    
    #region IRelationAccessor Members

    /// <summary>
    /// 
    /// A collection of the calculated tops of the linked element.
    /// </summary>
    /// <returns>A array of top elements.</returns>
    public override IEnumerable<IObjectBase> TopNodes
    {
      get
      {
        return Enumerable.Empty<IObjectBase>();
      }
    }

    /// <summary>
    /// 
    /// A collection of the calculated children of the linked element.
    /// </summary>
    /// <returns>A array of children elements.</returns>
    public override IEnumerable<IObjectBase> Children(IObjectBase swModule)
    {
      // Nothing is generated or cached when there are no segments to relocate.
      if ((OriginalSegmentsToRelocate == null) ||
          !OriginalSegmentsToRelocate.Any())
      {
        return Enumerable.Empty<IObjectBase>();
      }

      // Generated copies are cached per module. A repeated call returns the same objects instead
      // of generating duplicates.
      if (GeneratedForModule.ContainsKey(swModule))
      {
        return GeneratedForModule[swModule];
      }

      // The bounds start at MaxValue and 0, so the first segment sets both of them.
      ulong OriginalSegmentAddress = UInt64.MaxValue;
      ulong MaximumSegmentAddress = 0;

      // Retrieve bounds. Segments may not be consecutive.
      foreach (IObjectBase oBaseList in OriginalSegmentsToRelocate)
      {
        ulong ulSegmentAddress = datAddress.GetValue(oBaseList);
        ulong ulSegmentLength  = datLength.GetValue(oBaseList);

        if (OriginalSegmentAddress > ulSegmentAddress)
        {
          OriginalSegmentAddress = ulSegmentAddress;
        }

        // The end is exclusive. A segment at 0x1400 with length 0x80 ends at 0x1480.
        ulong ulSegmentMaximum = ulSegmentAddress + ulSegmentLength;

        if (ulSegmentMaximum > MaximumSegmentAddress)
        {
          MaximumSegmentAddress = ulSegmentMaximum;
        }
      } // for

      // The span includes gaps between segments so their relative offsets are kept. Segments at
      // 0x1000 (0x100 bytes) and 0x1400 (0x80 bytes) need 0x480 bytes.
      ulong ulSpace = MaximumSegmentAddress - OriginalSegmentAddress;
      ulong? ulRelocatedAddress = null;

      // The first block in the dictionary's enumeration order that fits is taken. It is not
      // necessarily the lowest or smallest block.
      foreach (ulong ulFreeStart in freeMemory.Keys)
      {
        // Get alignment 8 for free space.
        ulong alignRemainderBytes = ulFreeStart & 7;
 
        // Bytes needed for alignment
        ulong alignNeededBytes = (alignRemainderBytes != 0 ? (8 - alignRemainderBytes) : 0);

        // Aligned free space start
        ulong ulFreeVal = (ulFreeStart + alignNeededBytes);

        // Check for correct alignment
        if (freeMemory[ulFreeStart] >= alignNeededBytes)
        {
          // Remaining free memory between the start of the free space and its end
          ulong ulFreeSpace = (freeMemory[ulFreeStart] - alignNeededBytes);

          // Is there enough space for the segments to relocate?
          if (ulSpace <= ulFreeSpace)
          {
            // This is a delta, not an address. With the lowest original at 0x1000 and aligned
            // start 0x2008 it is 0x1008, so 0x1400 moves to 0x2408. If the target lies below the
            // original, the value wraps, and adding it below wraps back to the right address as
            // long as ulong arithmetic stays unchecked.
            ulRelocatedAddress = (ulFreeVal - OriginalSegmentAddress);
            break;
          }
        }
      }

      List<IObjectBase> RelocatedSegments = new List<IObjectBase>();

      if (ulRelocatedAddress != null)
      {
        ulong ulDelta = ulRelocatedAddress.Value;

        foreach (IObjectBase oBaseList in OriginalSegmentsToRelocate)
        {
          ulong ulAddress = datAddress.GetValue(oBaseList) + ulDelta;

          IObjectBase obj = iGenSegment.Generate(datName.GetValue(oBaseList), 
                                                 ulAddress, 
                                                 datLength.GetValue(oBaseList), 
                                                 (Segment.Flags)datFlags.GetValue(oBaseList)
                                                );

          // This links each copy to its original, so the copy can be found from the original
          // through the CopyConfig relation.
          iRelCopyConfig.Add(obj, oBaseList, null);
          RelocatedSegments.Add(obj);
        }
      }
      else
      {
        // The memory type in the message is taken from the first original segment only.
        string type = "RAM";
        if ((datFlags.GetValue(OriginalSegmentsToRelocate.First()) & (uint)Segment.Flags.Flash) == (uint)Segment.Flags.Flash)
        {
          type = "Flash";
        }
        
        Object oBase = Object.CreateObject<Object>("torneTec.EIF.ApplRoot");
        IFMessages iMsg = Object.GetInterface<IFMessages>(oBase);

        // Only a message is raised and no exception is thrown. The empty list is still attached
        // and cached below, so the message appears once per module.
        iMsg.AddMessage(MessageType.Error, 
                        "GUI.Configuration", 
                        null,
                        "The Software Module segments could not be relocated. No free {0} memory block of 0x{1:X} bytes is available. Check the segment definitions in the Software Module description files.",
                        type, ulSpace);
      }

      // This runs even when nothing was placed, which attaches an empty list.
      iRelSegment.Add(RelocatedSegments, swModule, null);
      GeneratedForModule.Add(swModule, RelocatedSegments);

      return RelocatedSegments;
    }

    #endregion
  }
}	
