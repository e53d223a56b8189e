/*
 * Arranges a list of item data and returns three out lists (old positions, overlay offsets and
 * per-item resize flags), plus a query for the total duration.
 */
using System.Collections.Generic;
using System.Windows;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Interfaces
{
	public interface IItemOrganizer
	{
		void Organize(List<ItemData> data, out List<Vector> OldPositions, out List<double> OverlayOffsets, out List<bool> ResizeItem);

		/// <summary>
		/// gets the total true duration
		/// </summary>
		double GetTotalDuration();
	}
}
