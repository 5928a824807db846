using FenvaTix.App.Base;
using FenvaTix.App.Base.Resources.Service;
using FenvaTix.Base.Resources.Model;
using FenvaTix.Server.Data;
using Plugin.InAppBilling;

namespace FenvaTix.Tests;

/// <summary>
/// The library's purchase report, called in-process as an app using the library would call it.
/// Tests that point the app's ConfigManager at their service share one collection.
/// </summary>
[Collection("app in-process")]
public class PaystubTests
{
	/// <summary>Points the app's own ConfigManager at the device's service stand-in.</summary>
	internal static void UseService(Device device)
	{
		Environment.SetEnvironmentVariable("FENVATIX_SERVICE_URL", device.Server.ApiAddress);
		FenvaTix.Base.Student.Managers.ConfigManager.Instance = new FenvaTix.App.Student.Managers.ConfigManager();
	}

	/// <summary>Reports one purchase per product (order id = product id) and returns what the service got.</summary>
	static async Task<List<PurchaseReport>> Report(Device device, int expected, params string[] products)
	{
		UseService(device);
		var service = new GooglePlayPaystubService(CrossInAppBilling.Current);
		foreach (var product in products)
			service.DoPaystub(new Purchase { Products = [product], OrderId = product, OriginalJson = "{\"productId\":\"" + product + "\"}" }, 7, 0, null, "log");
		for (var i = 0; i < 100 && device.Server.State.PurchaseReports.Count < expected; i++)
			await Task.Delay(50);
		await Task.Delay(300);
		lock (device.Server.State)
			return device.Server.State.PurchaseReports.ToList();
	}

	[Fact]
	public async Task AKnownProductIsReportedWithItsPackageType()
	{
		await using var device = await Device.Start();

		var report = Assert.Single(await Report(device, 1, Constants.PAID_NJ_DRIVERS_COURSE_2013));

		Assert.Equal(new PurchaseReport("1", "7", Constants.PAID_NJ_DRIVERS_COURSE_2013, Constants.PAID_NJ_DRIVERS_COURSE_2013,
			"{\"productId\":\"" + Constants.PAID_NJ_DRIVERS_COURSE_2013 + "\"}", "log"), report);
	}

	[Fact]
	public async Task PairsShareOnePackageTypeAndUnknownProductsSendNothing()
	{
		await using var device = await Device.Start();
		var expected = new Dictionary<string, string>
		{
			[Constants.PAID_SZ_SAFEDRIVER_COURSE] = Constants.PAID_SZ_SAFEDRIVER_COURSE,
			[Constants.NJ_PURCHASE_FEE] = Constants.NJ_PURCHASE_FEE,
			[Constants.HI_PURCHASE_FEE] = Constants.NJ_PURCHASE_FEE,
			[Constants.SZ_NJ_PURCHASE_FEE] = Constants.SZ_NJ_PURCHASE_FEE,
			[Constants.SZ_HI_PURCHASE_FEE] = Constants.SZ_NJ_PURCHASE_FEE,
			[Constants.NJ_CA_PURCHASE_FEE_2016] = Constants.NJ_CA_PURCHASE_FEE_2016,
			[Constants.HI_CA_PURCHASE_FEE_2017] = Constants.NJ_CA_PURCHASE_FEE_2016,
			[Constants.SZ_NJ_CA_PURCHASE_FEE_2016] = Constants.SZ_NJ_CA_PURCHASE_FEE_2016,
			[Constants.SZ_HI_CA_PURCHASE_FEE_2017] = Constants.SZ_NJ_CA_PURCHASE_FEE_2016,
		};

		var reports = await Report(device, expected.Count, ["unknown_product", .. expected.Keys]);

		Assert.Equal(expected, reports.ToDictionary(r => r.TransactionId, r => r.PackageType));
	}
}
