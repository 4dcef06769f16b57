/*
 * Reply shape for a set-discarded call, holding only a boolean result.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SetDiscardedResponse
    {
        public bool result {get;set;}
    }  
}
