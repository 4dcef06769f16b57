/*
 * Plain data holders for web-service messages: a boolean result, a map id to request, and map data
 * returned as a string.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
public class SetDeletedResponse
{
	public bool result {
		get;
		set;
	}
}

class GetMapDataRequest
{
	public int id;
}

public class GetMapDataResponse
{
	public string data;
}
}
