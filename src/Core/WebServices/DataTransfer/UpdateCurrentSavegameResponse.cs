/*
 * Response payload reporting whether the savegame update succeeded.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class UpdateCurrentSavegameResponse
    {
        public bool success;
    }
}
