/*
 * Single-method contract that processes one ItemData.
 */
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Classes.ItemProcessor
{
	public interface IItemProcessor
	{
		void process(ItemData item);
	}
}
