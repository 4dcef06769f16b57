/*
 * Request payload carrying savegame data as a single string.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
   public class UpdateCurrentSavegameRequest
    {
        public string data { get; set; }
    }
}
