/*
 * Holds a savegame record's numeric id and its data string.
 */
namespace GalsaNia.BW.Game.Core.Model
{
	public class OnlineGameSavegame
	{
		public OnlineGameSavegame()
		{
		}
		
		public int savegameId { get; set; }
		public string data { get; set; }
	}
}
