/*
 * The response to setting an achievement: a result flag and an integer result_id.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SetAchievementResponse
    {
        public bool result { get; set; }

        public int result_id { get; set; }
    }
}
