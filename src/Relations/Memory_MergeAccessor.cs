using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.EIF.Dataobject.Definitions.Memory;
using torneTec.EIF.Tools.Dataaspect;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Dataobject.Definitions.CheckTypes;


namespace torneTec.EIF.Datahandler.Dalmerex.ACM.Relations
{
	/// <summary>
	/// Class to merge memory
	/// </summary>
	public class Memory_MergeAccessor : RelationAccessorBase
	{
		#region Member Variables
		/// <summary>
		/// Reference to kernel
		/// </summary>
		private readonly Access				dataKernel				= null;

		/// <summary>
		/// Reference to management
		/// </summary>
		private readonly Access				dataManagement			= null;
		/// <summary>
		/// Container instance of Memory_MergeAccessor
		/// </summary>
		private readonly Container			Handle					= null;
		/// <summary>
		/// Reference to memory generator
		/// </summary>
		private IGenerator<IObjectBase>		iGenMemory				= null;
		/// <summary>
		/// Reference to memory relation accessor
		/// </summary>
		private IRelationAccessor			iRelMemory				= null;
		/// <summary>
		/// Reference to memory relation accessor inverse
		/// </summary>
		private IRelationAccessor			iRelMemoryInverse		= null;
		/// <summary>
		/// Reference to copy config relation accessor
		/// </summary>
		private IRelationAccessor			iRelCopyConfig			= null;
		/// <summary>
		/// Reference to relapplmemory relation accessor
		/// </summary>
		private IRelationAccessor			relApplication2Memory	= null;
		/// <summary>
		/// Reference to memory_copy relation accessor
		/// </summary>
		private IRelationAccessor			relApplication2MemoryCopy = null;
		/// <summary>
		/// Reference to address data accessor
		/// </summary>
		private IDataAccessor<ulong>		datAddress				= null;
		/// <summary>
		/// Reference to length data accessor
		/// </summary>
		private IDataAccessor<ulong>		datLength				= null;
		/// <summary>
		/// Reference to flags data accessor
		/// </summary>
		private IDataAccessor<uint>		datFlags				= null;
		/// <summary>
		/// Reference to content data accessor
		/// </summary>
		private IDataAccessor<IList<byte>>	datContent				= null;
		/// <summary>
		/// Reference to entity name data accessor
		/// </summary>
		private IDataAccessor<string>		datEntityTypeName		= null;
		/// <summary>
		/// Reference to key provider
		/// </summary>
		private Func<IObjectBase, object>	keyProvider				= null;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor for Memory_MergeAccessor
		/// </summary>
		/// <param name="kernel">Reference to kernel</param>
		/// <param name="dataManagement">Reference to management</param>
		/// <param name="args">Arguments passed to accessor</param>
		public Memory_MergeAccessor( Access kernel, Access dataManagement, IList args )
		{
			this.dataKernel			= kernel;
			this.dataManagement		= dataManagement;
			// The as cast leaves Handle null when args[0] is not a Container.
			this.Handle				= args[0] as Container;
			InitMembers();
		}

		/// <summary>
		/// Initialization of accessor members
		/// </summary>
		private void InitMembers()
		{
			iGenMemory				= this.dataManagement.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Memory", Handle);
			iRelMemory			    = this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Memory", Handle);
			iRelMemoryInverse		= this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_MemoryInverse", Handle);
			iRelCopyConfig			= this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_CopyConfig", Handle);
			relApplication2Memory	= this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Memory", Handle);
			relApplication2MemoryCopy= this.dataManagement.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_ACM_Memory_Copy", Handle);
			datAddress				= this.dataManagement.DataAspect.GetDataAccessor<ulong> ("Address");
			datLength				= this.dataManagement.DataAspect.GetDataAccessor<ulong> ("Length");
			datFlags				= this.dataManagement.DataAspect.GetDataAccessor<uint>  ("Flags");
			datContent				= this.dataManagement.DataAspect.GetDataAccessor<IList<byte>> ("Content");
			datEntityTypeName		= this.dataManagement.DataAspect.GetDataAccessor<string> ("EntityTypeName");
			// The key is the boxed Address, so memories sort by start address.
			keyProvider				= (obj => this.datAddress.GetValue(obj));
		}
		#endregion


		#region Overrides
		/// <summary>
		/// Returns the memory elements of the datahandler container
		/// </summary>
		public override IEnumerable<IObjectBase> TopNodes
		{
			get
			{
				return Enumerable.Empty<IObjectBase>();
			}
		}
		/// <summary>
		/// Returns the children of the passed parent
		/// </summary>
		/// <param name="appl">Parent node</param>
		/// <returns>Enumerable list of children</returns>
		public override IEnumerable<IObjectBase> Children(IObjectBase appl)
		{
			if (appl == null)
				return Enumerable.Empty<IObjectBase>();

			List<IObjectBase> listMemoryToReturn = new List<IObjectBase>();
			// One transaction spans the whole call. It switches to writing only around generating
			// a merged memory and is ended once, after the loop.
			IAccessTransaction writeTransaction = this.dataManagement.TransactionAspect.StartWriteTransaction(false);

			IEnumerable<IObjectBase> memoryList	= this.relApplication2Memory.Children(appl).OrderBy(keyProvider);
			var memoryCopy	= this.relApplication2MemoryCopy.Children(appl);
			// Copies are left out of the main list. Each is either merged into the memory it
			// starts in or returned at the end.
			memoryList		= memoryList.Except(memoryCopy);
			foreach (var currentMemory in memoryList)
			{
				var SWModules = this.iRelMemoryInverse.Children(currentMemory).Where(o => this.datEntityTypeName.GetValue(o) == "torneTec_EIF_SWModule");
				// swModule is null when no SWModule refers to the memory, and a merged memory is
				// then added with that null parent.
				var swModule = SWModules.FirstOrDefault();

				ulong address	= this.datAddress.GetValue(currentMemory);
				ulong addressEnd= address + this.datLength.GetValue(currentMemory);
				var content		= new List<byte>(this.datContent.GetValue(currentMemory)); //muss eine Liste werden (anderes Merge erwartet Liste, und ist schon vorhanden)
				var memoryConfig= this.iRelCopyConfig.Children(currentMemory);
				// memoryCopy is a lazy chain of Except calls, so each enumeration re-runs the
				// Children query and all the exclusions. Config copies of this memory are taken
				// out so they are not returned again at the end.
				memoryCopy		= memoryCopy.Except(memoryConfig);

				IObjectBase copyMemoryFromConfig = currentMemory;
				bool merged = false;

				//bestehende Config Copies müssen zusammengefügt werden
				if (memoryConfig.Any())
				{
					foreach (var memConfig in memoryConfig)
					{
						ulong		addressConfig	= this.datAddress.GetValue(memConfig);
						List<byte>	contentConfig	= new List<byte>(this.datContent.GetValue(memConfig));
						// If the config copy has its own CopyConfig child, that child's address
						// becomes the insertion point.
						IObjectBase addressConfMem	= this.iRelCopyConfig.Children(memConfig).FirstOrDefault();
						if(addressConfMem != null)
						{
							addressConfig = this.datAddress.GetValue(addressConfMem);
						}
						// Offset into content: memory at 0x1000 and a config address of 0x1020
						// give 0x20.
						ulong	insertat    = (addressConfig - address);

						// Each merge works on the previous result, so the order of the config
						// copies matters.
						IEnumerable<byte> updated		= BitHandler.MergeLists(content, contentConfig, (uint) insertat);
						content = new List<byte>(updated);
						merged = true;
					}
				}

				//Copies zusammenfügen; Vorcondition: Copies sind absteigend nach Address sortiert
				var removeFromCopy = new List<IObjectBase>();
				foreach (var currentMemoryCopy in memoryCopy)
				{
					ulong currentCopyAddress = this.datAddress.GetValue(currentMemoryCopy);
					// Only the copy's start is checked against the half-open range from address to
					// addressEnd; its length is not.
					if (address <= currentCopyAddress && currentCopyAddress < addressEnd)
					{
						List<byte> contcurCopy = new List<byte>(this.datContent.GetValue(currentMemoryCopy));
						ulong      insertat    = (currentCopyAddress - address);
						IEnumerable<byte>    updated     = BitHandler.MergeLists(content, contcurCopy, (uint)insertat);
						
						content = new List<byte>(updated);
						removeFromCopy.Add(currentMemoryCopy);

						merged = true;
					}
				}
				// Merged copies leave the pool, so no later memory merges them and they are not
				// returned at the end.
				memoryCopy = memoryCopy.Except(removeFromCopy);

				if (merged)
				{
					// Neues MemoryObj (mergedMem)
					this.dataManagement.TransactionAspect.SwitchToWritingState(writeTransaction);

					// The merged memory takes the original address and flags plus HBPCopy. The
					// original memory object is left as it is.
					copyMemoryFromConfig = this.iGenMemory.Generate(address, content, ((Flags)this.datFlags.GetValue(currentMemory) | Flags.HBPCopy));
					this.iRelMemory.Add(copyMemoryFromConfig, swModule, null);
					this.dataManagement.TransactionAspect.SwitchToReadingState(writeTransaction);
				}
				// Returns the merged memory in place of the original, or the original when nothing
				// was merged.
				listMemoryToReturn.Add(copyMemoryFromConfig);
			}
			// Unmerged copies are appended after all memories, outside the address order.
			listMemoryToReturn.AddRange(memoryCopy);
			this.dataManagement.TransactionAspect.EndWriteTransaction(writeTransaction);
			return listMemoryToReturn;
		}
		#endregion
	}
}
