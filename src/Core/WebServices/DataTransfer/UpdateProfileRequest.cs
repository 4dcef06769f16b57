/*
 * Request payload identifying a user and carrying avatar id, real name, hometown and languages.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class UpdateProfileRequest
    {
        public int userId { get; set; }
        public string avatar_id { get; set; }
        public string realname { get; set; }
        public string hometown { get; set; }
        public string languages { get; set; }
    }
}
