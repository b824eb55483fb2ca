/*
 * Captures a layout for undo as a serialized LayPackage, stored as a difference stream against an
 * earlier snapshot, plus the scene's agent state when a scene exists. Each read of Lay
 * deserializes a new layout and links every part's drawing and info back to the part before
 * processing adapters.
 */
using System;

namespace Flux
{
	//====================================

	public class LayoutUndoSnapshot : IUndoSnapshot, IDisposable
	{
		public readonly AgentState AgentState;

		//----------------------------

		public LayoutUndoSnapshot(IUndoSite site, Layout lay, LayoutUndoSnapshot basis, string description)
		{
			Description = description;
			Site = site;

			if(Lux.UIScene is not null)
				AgentState = new AgentState(Lux.UIScene);

			var data = new AuWriter(new LayPackage(lay)).Save().Data;
			// Diffs against the basis snapshot's stream, or against an empty stream when there is
			// no basis.
			mStm = DiffStream.Create(data, basis?.mStm ?? DiffStream.Empty);
		}

		//----------------------------
		// IUndoSnapshot

		/// <summary>Note: The lay data is reconstructed on every call</summary>
		public Layout Lay
		{
			get {
				var pack = (LayPackage) new AuReader(new ByteStm(mStm.Data)).Load();

				foreach(var part in pack.Parts) {
					part.Dwg.Owner = part;
					part.Info.Owner = part;
				}

				pack.Lay.ProcessAdapters();
				pack.Lay.AgentState = AgentState;
				return pack.Lay;
			}
		}

		public string Description	{ get; }
		public IUndoSite Site		{ get; }

		// IDisposable
		public void Dispose()
		{
		}

		private DiffStream mStm;
	}
}
