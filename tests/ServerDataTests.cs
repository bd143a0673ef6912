/*
 * Parses sample server JSON with Unity's JsonUtility into the CaldeZa data classes, both the
 * generic ResultMessage envelope and bare collection types, and checks that each field lands where
 * expected.
 */
using CaldeZa;
using UnityEngine;
using Xunit;

public class ServerDataTests
{
	[Fact]
	public void ServerJsonReadsIntoTheDataClasses()
	{
		var lobby = JsonUtility.FromJson<ResultMessage<LoobyDataResult>>(
			"{\"status\":1,\"code\":200,\"message\":\"ok\",\"data\":{\"domain\":\"127.0.0.1\",\"port\":7000,\"token\":\"t\",\"expiredTime\":4102444800000}}");
		Assert.Equal(200, lobby.code);
		Assert.Equal(7000, lobby.data.port);
		// The value exceeds the 32-bit range, so this only passes if the full number survives
		// parsing.
		Assert.Equal(4102444800000, lobby.data.expiredTime);
		Assert.Equal("sam", JsonUtility.FromJson<ResultMessage<Me>>("{\"data\":{\"username\":\"sam\"}}").data.username);
		var price = JsonUtility.FromJson<ResultMessage<PremiumPrice>>("{\"data\":{\"price\":\"1,99\",\"currencyCode\":\"EUR\"}}").data;
		// The price stays a text string, comma included, with no numeric conversion.
		Assert.Equal("1,99", price.price);

		var cloud = JsonUtility.FromJson<CloudGameDataCollection>("{\"datas\":[{\"_id\":\"1\",\"gameId\":\"g\",\"userId\":\"u\",\"status\":\"s\"},{\"_id\":\"2\"}]}");
		Assert.Equal(new[] { "1", "2" }, System.Array.ConvertAll(cloud.datas, d => d._id));
		var cells = JsonUtility.FromJson<GameCellDownloadDTOCollection>("{\"data\":[{\"gameCellId\":\"c\",\"url\":\"u\",\"lang\":\"en\",\"cheat\":\"x\"}]}");
		Assert.Equal("u", cells.data[0].url);
		var cell = JsonUtility.FromJson<GameCellDTO>("{\"gameCellId\":\"c\",\"hoursNumber\":12,\"lang\":\"jp\"}");
		Assert.Equal(12, cell.hoursNumber);

		var update = JsonUtility.FromJson<ForceUpdateResponse>("{\"downloadUrl\":\"u\"}");
		// Keys absent from the JSON leave their fields at defaults, false and zero.
		Assert.False(update.supported);
		Assert.Equal(0, update.version);
	}
}
