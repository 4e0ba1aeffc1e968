/*
 * The rules that the core's models and helpers rest on: the JSON converters of the advert row,
 * the Dutch price labels, keeping the login pair in the settings, and the messenger.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RefresherCore.Classes;
using RefresherCore.Enums;
using RefresherCore.Helpers;
using Xunit;

namespace RefresherCore.Tests
{
    /// <summary>
    /// Checks the rules under the core without any site traffic. It covers how the advert row's
    /// enum properties convert to and from upper-case JSON strings, how price types map to Dutch
    /// labels, how the login pair is written to and removed from the settings, and how the
    /// messenger routes messages by the type argument of Send. Each test calls the static helpers
    /// directly and reads the result back from the same settings, JSON text or list of received
    /// messages.
    /// </summary>
    public class ModelTests : HostTest
    {
        [Fact]
        public void ConvertersReadKnownUnknownAndNullValues()
        {
            var adverts = Advertentie.FromJson(@"[
                {""itemId"": ""m1"", ""priceType"": ""MIN_BID"", ""status"": ""EXPIRING"", ""dealerPackage"": ""BASIC""},
                {""itemId"": ""m2"", ""priceType"": ""AUCTION"", ""status"": ""SOLD"", ""dealerPackage"": ""GOLD""},
                {""itemId"": ""m3"", ""priceType"": null, ""status"": null, ""dealerPackage"": null}]");

            Assert.Equal(PriceTypeEnum.PriceType.MinBid, adverts[0].PriceType);
            Assert.Equal(StatusEnum.Status.Expiring, adverts[0].Status);
            Assert.Equal(DealerPackageEnum.DealerPackage.Basic, adverts[0].DealerPackage);
            // Strings the converters do not know still parse: an unknown price type becomes Notk,
            // an unknown status Unknown and an unknown dealer package None, so the whole list is
            // still read.
            Assert.Equal(PriceTypeEnum.PriceType.Notk, adverts[1].PriceType);
            Assert.Equal(StatusEnum.Status.Unknown, adverts[1].Status);
            Assert.Equal(DealerPackageEnum.DealerPackage.None, adverts[1].DealerPackage);
            // A JSON null stays null on the nullable property and does not become one of the
            // fallback values.
            Assert.Null(adverts[2].PriceType);
            Assert.Null(adverts[2].Status);
            Assert.Null(adverts[2].DealerPackage);
        }

        [Fact]
        public void ConvertersWriteBackWhatTheyRead()
        {
            var advert = new Advertentie { ItemId = "m1", PriceType = PriceTypeEnum.PriceType.Fixed, Status = StatusEnum.Status.Active, DealerPackage = DealerPackageEnum.DealerPackage.None };
            var json = new[] { advert }.ToJson();
            // The written JSON has no space after the colon, which is why these exact substrings
            // match.
            Assert.Contains("\"priceType\":\"FIXED\"", json);
            Assert.Contains("\"status\":\"ACTIVE\"", json);
            Assert.Equal(advert.ItemId, Advertentie.FromJson(json)[0].ItemId);

            // A second round trip covers other members of each enum, including Basic, which the
            // reading test only met as input.
            advert.PriceType = PriceTypeEnum.PriceType.Free;
            advert.Status = StatusEnum.Status.Expiring;
            advert.DealerPackage = DealerPackageEnum.DealerPackage.Basic;
            var again = Advertentie.FromJson(new[] { advert }.ToJson())[0];
            Assert.Equal(PriceTypeEnum.PriceType.Free, again.PriceType);
            Assert.Equal(StatusEnum.Status.Expiring, again.Status);
            Assert.Equal(DealerPackageEnum.DealerPackage.Basic, again.DealerPackage);
        }

        [Fact]
        public void PriceTypesHaveDutchLabels()
        {
            Assert.Equal("Vaste prijs", PriceTypeEnum.PriceType.Fixed.Translate());
            Assert.Equal("Gereserveerd", PriceTypeEnum.PriceType.Reserved.Translate());
            // A value outside the enum gets an empty label instead of an exception.
            Assert.Equal(string.Empty, ((PriceTypeEnum.PriceType)99).Translate());
        }

        [Fact]
        public void CredentialsAreSavedAndRemovedThroughSettings()
        {
            SettingUtils.SaveCredentials("verkoper@example.com", "geheim");
            Assert.Equal("verkoper@example.com", Settings.UserName);
            Assert.Equal("geheim", Settings.Password);

            SettingUtils.RemoveCredentials();
            Assert.Equal(string.Empty, Settings.UserName);
            Assert.Equal(string.Empty, Settings.Password);

            Settings.UseLocalImages = true;
            // Setting one option must leave another untouched, so the agreement flag keeps its
            // default.
            Assert.False(Settings.AcceptedUserAgreement);
        }

        [Fact]
        public void MessengerDeliversToSubscribersOfTheExactType()
        {
            var received = new List<string>();
            var subscriber = new object();
            FormsMessengerService.Instance.Subscribe<SystemMessageModel>(subscriber, (sender, message) => received.Add("systeem " + message.Title));
            FormsMessengerService.Instance.Subscribe<BaseMessageModel>(subscriber, (sender, message) => received.Add("basis " + message.Name));

            FormsMessengerService.Instance.Send(new SystemMessageModel { Title = "Update" });
            // Delivery follows the type argument, not the runtime type: sent as the base type,
            // this message reaches only the base subscriber, just as the plain send above reached
            // only the subclass subscriber.
            FormsMessengerService.Instance.Send<BaseMessageModel>(new SystemMessageModel { Name = "Als basis" });
            // Unsubscribing this subscriber by type stops the last message, so exactly two entries
            // arrive.
            FormsMessengerService.Instance.Unsubscribe<SystemMessageModel>(subscriber);
            FormsMessengerService.Instance.Send(new SystemMessageModel { Title = "Na afmelden" });

            Assert.Equal(new[] { "systeem Update", "basis Als basis" }, received);
        }
    }
}
