/*
 * A request body naming a single achievement by its integer id.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SetAchievementRequest
    {
        public int achievementId { get; set; }
    }
}
