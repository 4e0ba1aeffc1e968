/*
 * Scrapes an ad's edit page with HtmlAgilityPack and turns its fields into form values, patches
 * the ad's API JSON, and sends the result to a back-end. The page readers each take the parsed
 * document and return one value or a collection; for missing contact data they fall back to the
 * logged-in user's profile. Progress goes out as tuples whose number grows by 100 per advert. The
 * outcome of each update is written into the advert's AdvertUpdateResult. The user's cache folders
 * are matched to advert ids, and folders that no longer match are deleted or moved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using Flurl;
using Flurl.Http;
using Acr.UserDialogs;
using System.IO;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using RefresherCore.Classes.Auction;
using Newtonsoft.Json.Linq;
using RefresherCore.Classes.Marktplaats;
using Xamarin.Forms;
using PCLStorage;
using HtmlAgilityPack;
using System.Text;
using System.Net.Http;
using RefresherCore.Interfaces;
using Splat;


namespace RefresherCore.Handlers
{
    public static partial class AdvertsHandler
    {
        #region Properties
        private static readonly int _maxAttempts = 10;
        public static IAdvertentiesView AdvertentiesViewModel;//note: only needed for windows behavior
        #endregion

        #region Methods

        /// <summary>
        /// Routes a confirmation dialog by platform. On PC, AdvertentiesViewModel must be assigned
        /// before this is called, because the dialog is converted and handed to that view; every
        /// other platform shows it through Acr.UserDialogs.
        /// </summary>
        public static void HandleDialog(ConfirmConfig dialog)
        {
            if (MainViewModel.CurrentMainViewModel.GetPlatform() == Platform.PC)
            {
                AdvertentiesViewModel.HandleDialog(dialog.ConvertToUserDialog());
            }
            else
            {
                UserDialogs.Instance.Confirm(dialog);
            }
        }

        //series of event handlers that allows views to respond to changes in the flow of an automatic update without mutating the
        #region AdvertUpdateEvents
        //event that is called when any part of an advert is updated. (imagesprocessed, fieldsprocessed, succeeded)
        public static event AdvertProcessed AdvertUpdated;

        /// <summary>
        /// Creates an int/string tuple which indicates the progress.
        /// </summary>
        private static Tuple<Advertentie, Tuple<int, string>> GetProgress(Advertentie advert, int maxAdverts, int advertProgress, string message)
        {
            // Each advert gets its own block of 100 on the progress scale, offset by its one-based
            // UpdateNumber. For example, UpdateNumber 3, advertProgress 40 and maxAdverts 5 give
            // the value 240 and the text "3/5:" followed by the message.
            return Tuple.Create(advert, Tuple.Create(((advert.UpdateNumber - 1) * 100) + advertProgress, GetProgressPrefix(advert.UpdateNumber, maxAdverts) + message));
        }

        private static string GetProgressPrefix(int advertNumber, int maxAdverts)
        {
            // The "n/max:" prefix appears only when more than one advert is being updated. With
            // maxAdverts 1 or less the message is reported bare.
            return maxAdverts > 1 ? string.Concat(advertNumber, "/", maxAdverts, ":") : string.Empty;
        }

        /// <summary>
        /// Performs a series of checks to determine if the updated advert was successfull and removes the advertId from the collection of adverts to update.
        /// </summary>
        private static void ProcessUpdateResult(Advertentie advert, IProgress<Tuple<Advertentie, Tuple<int, string>>> progress, int maxAdverts)
        {
            // Success depends only on whether an error message or a post error message was recorded
            // on the result. Either way the advert is reported at 100 percent of its block.
            if (string.IsNullOrEmpty(advert.AdvertUpdateResult.Message) && string.IsNullOrEmpty(advert.AdvertUpdateResult.PostErrorMessage))
            {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
                // The null-conditional report lets callers pass no progress sink.
                progress?.Report(GetProgress(advert, maxAdverts, 100, "Advertentie geplaatst!"));
            }
            else
            {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.Failed;
                progress?.Report(GetProgress(advert, maxAdverts, 100, "Omhoogplaatsen mislukt!"));
            }
        }

        /// <summary>
        /// Checks if this advert can be updated, mutates the update status on the advert and reports progress. 
        /// </summary>
        private static bool CanUpdateAdvert(Advertentie advert, IProgress<Tuple<Advertentie, Tuple<int, string>>> progress)
        {
            // Credits are checked for a single advert per call, so a batch is stopped at the first
            // advert the balance cannot cover.
            if (!CreditsHandler.CanUpdateAmountOfAdverts(1))
            {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.OutOfCredits;
                // Passing 1 as maxAdverts leaves out the "n/max:" prefix on this message. This
                // call has no null-conditional, so a progress sink must be supplied here.
                progress.Report(GetProgress(advert, 1, 100, "Plaatsen afgebroken. Onvoldoende credits."));
                return false;
            }
            return true;
        }

        private static void LinkNewAdvertToOldAdvert(JObject postResult, Advertentie advert)
        {
            // An empty AdvertentieNieuw is assigned first, so NewAdvert is never null after this
            // method, even when the post failed.
            advert.NewAdvert = new AdvertentieNieuw();

            //note: Arbitrary Error Message Catching
            if (postResult.SelectToken("details") != null)
            {
                // Any "details" token marks the post as failed. Each message is assigned rather
                // than appended, so after the loop PostErrorMessage holds the text of the last
                // detail plus a newline.
                foreach (JToken errorMessage in postResult.SelectToken("details").Children())
                {
                    advert.AdvertUpdateResult.UpdateResult = UpdateResult.Failed;
                    advert.AdvertUpdateResult.PostErrorMessage = errorMessage.SelectToken(@"message").ToString() + Environment.NewLine;
                }
                return;
            }

            //note: Publication Successful
            advert.NewAdvert = AdvertentieNieuw.FromJson(postResult.ToString());
            advert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
            return;
        }
        #endregion

        /// <summary>
        /// Removes all irrelevant location fields and sets the postcode field and cityname to the relevant values.
        /// </summary>
        private static void FixLocationInformation(Advertentie advert)
        {
            //note: only allows postcode and latitude/longitude.
            if (advert.AdvertFromApi.SelectToken(@"location") != null)
            {
                // Only the location's cityName field is removed. The postcode is then replaced
                // with the logged-in user's profile postcode, so the posted location always
                // follows the profile and not the original ad.
                advert.AdvertFromApi.SelectToken(@"location").RemoveFields(@"cityName");
                advert.AdvertFromApi.SelectToken(@"location")[@"postcode"] = LoginHandler.LoggedInUser.UserProfileData.Postcode;
            }
        }

        private static string ChangeXLImageUrlToOriginal(string largeImage)
        {
            // The URL must contain "$_", otherwise IndexOf returns -1 and Remove throws
            // ArgumentOutOfRangeException. Everything from the first "$_" onward is replaced, so
            // ".../abc/$_85.JPG" becomes ".../abc/$_86.JPG".
            return largeImage.Remove(largeImage.IndexOf("$_")) + "$_86.JPG";
        }

        /// <summary>
        /// Undoes unnessecery conversion of regular advert to auctionadvert.
        /// The site converts adverts into selfbidding adverts when there is biddingdata filled in, which it shouldnt.
        /// </summary>
        private static string CheckPriceOptions(Advertentie advert)
        {
            //note: don't change auction modeltype and remove redundant bidding
            if (!string.IsNullOrEmpty(advert.ErrorMessage))
            {
                // An advert that already carries an error is left unchanged, and the empty string
                // signals that no options were rewritten.
                return string.Empty;
            }

            string refreshedOptions = string.Empty;
            // The model type is only switched when bidding is enabled and the current type is
            // exactly "fixed"; other types pass through unchanged. In that case minimalBid is
            // forced to 0.
            if (advert.BiddingEnabled && advert.AdvertFromApi.SelectToken($@"priceModel.modelType").ToString() == "fixed")
            {
                refreshedOptions = advert.AdvertFromApi.SetToken(@"priceModel.modelType", "bidding");
                advert.AdvertFromApi.SelectToken(@"priceModel")[@"minimalBid"] = 0;
            }

            return refreshedOptions;
        }

        private static string ConvertToJsonAdvertString(JObject apiAdvert)
        {
            // The JSON is cut to begin at the quote just before the first occurrence of "title",
            // so all keys before it are dropped. For example, {"id": 1, "title": "x"} becomes
            // {"title": "x"}. The "\r\n " and ", \"" sequences are then stripped, and the
            // StringContent round trip returns the text synchronously via Result.
            return new StringContent("{" + apiAdvert.ToString().Substring(apiAdvert.ToString().IndexOf(@"title") - 1).Replace("\r\n ", "").Replace(", \"", ",\"")).ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Retrieves the poststring containing the zipcode of the seller of the given html document.
        /// </summary>
        private static HttpValue GetZipcode(HtmlDocument htmlDoc, CookieCollection advertlinkCookies)
        {
            //get the cookie from the html page
            var pc = advertlinkCookies["pc"];
            // The profile postcode is the default. A "pc" cookie from the ad page overrides it,
            // and the HTML document is not consulted.
            var postCode = WebsiteHandler.Instance.LoggedInUser.UserProfileData.Postcode;

            //check if cookie is valid
            if (pc != null)
            {
                postCode = pc.Value;
            }

            return new HttpValue("contactInformation.postCode", postCode);
        }

        /// <summary>
        /// Retrieves the poststring containing the sellername of the seller of the given html document.
        /// </summary>
        private static HttpValue GetSellerName(HtmlDocument htmlDoc)
        {
            //get the sellername from the html page
            var htmlNodeSeller = htmlDoc.DocumentNode.Descendants(@"span").Where(o => o.GetAttributeValue("class", "") == "username ellipsis").FirstOrDefault();
            // "Verkoper" is used when no span with the exact class "username ellipsis" exists. The
            // same text is also the fallback when that span has no title attribute.
            string sellerName = "Verkoper";

            //check if link is valid
            if (htmlNodeSeller != null)
            {
                sellerName = htmlNodeSeller.GetAttributeValue("title", "Verkoper");
            }

            return new HttpValue("contactInformation.sellerName", sellerName);
        }

        /// <summary>
        /// Deprecated as a result of move to uri type. Is now handled in the expac modelconstructor towards local.
        /// </summary>
        private static string GetFileExtension(Uri uri)
        {
            //note: url ends all with an &. also works for localstorage.
            string result = uri.ToString().Substring(uri.ToString().LastIndexOf('.') + 1);
            if (result.EndsWith("&"))
                result = result.Remove(result.Length - 1);
            return result;
        }
        public static string GetFileExtension(this IFile file)
        {
            // Without a dot, LastIndexOf gives -1, so the whole file name is returned. For
            // example, "photo.png" gives "png" and "photo" gives "photo".
            return file.Name.Substring(file.Name.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Retrieves all unit volume attributes from the given html document.
        /// </summary>
        private static IEnumerable<HttpValue> GetAttributesContainingUnits(HtmlDocument htmlDoc)
        {
            var attributes = new HttpValueCollection();


            //note: (?) shipping attributes
            var documentNode = htmlDoc.DocumentNode.Descendants(@"div").Where(o => o.GetAttributeValue("class", "") == "attribute with-unit");
            IEnumerable<HtmlNode> elements;
            if (documentNode != null && documentNode.Count() > 0)
            {
                //note: inputnodes are full re-written because marktplaats uses the input id to set the data, so it is formatted wrongly.
                //We cant read the data from input ids because dynamic fields could change the id numbers.
                elements = documentNode.First().Descendants("input").Where(o => o.GetAttributeValue("type", "") == "text");
                foreach (HtmlNode node in elements)
                {
                    var name = node.GetAttributeValue("name", "");
                    var value = node.GetAttributeValue("value", "");

                    // The plural field name is rewritten to the singular form the post expects.
                    // For example, "numericAttributes[3]" becomes "numericAttribute[3]"; the index
                    // part is kept as found.
                    name = name.Replace("numericAttributes", @"numericAttribute");

                    attributes.Add(new HttpValue(name, value));
                }
            }

            // An empty collection comes back when the page has no such div.
            return attributes;
        }

        /// <summary>
        /// Retrieves all multiselection options from the given html document.
        /// </summary>
        private static IEnumerable<HttpValue> GetMultiSelectOptions(HtmlDocument htmlDoc)
        {
            var attributes = new HttpValueCollection();
            //note: multiselect post strings
            var documentNode = htmlDoc.DocumentNode.Descendants(@"div").Where(o => o.GetAttributeValue("class", "") == "ms-opt");
            IEnumerable<HtmlNode> elements, checkedElements;
            if (documentNode != null && documentNode.Count() > 0)
            {
                //note: inputnodes are full re-written because marktplaats uses the input id to set the data, so it is formatted wrongly.
                //We cant read the data from input ids because dynamic fields could change the id numbers.
                elements = documentNode.First().Descendants(@"input").Where(o => o.GetAttributeValue("type", "") == "checkbox");
                // HtmlAgilityPack returns "" for a valueless "checked" attribute, and this call
                // returns "unchecked" when the attribute is absent. Comparing to "" therefore
                // selects boxes written as bare "checked"; a box with checked="checked" would not
                // match.
                checkedElements = elements.Where(o => o.GetAttributeValue("checked", "unchecked") == "");
                if (checkedElements != null && checkedElements.Count() > 0)
                {
                    foreach (HtmlNode node in checkedElements)
                    {
                        var name = node.GetAttributeValue("name", "");
                        var value = node.GetAttributeValue("value", "");

                        // Names are singularised the same way as the unit attributes, and only the
                        // first "ms-opt" div is scanned.
                        name = name.Replace("multiSelectAttributes", @"multiSelectAttribute");

                        attributes.Add(new HttpValue(name, value));
                    }
                }
            }


            return attributes;
        }

        /// <summary>
        /// Returns the show on map attribute from the given html document.
        /// </summary>
        private static HttpValue GetShowOnMap(HtmlDocument htmlDoc)
        {
            //note: sets whether the map functionality should be on or off. off not implemented
            var value = "0";
            // The value is "on" when the seller-location item contains at least one link, and "0"
            // otherwise. The null check below never fails after Count() > 0.
            var documentNode = htmlDoc.DocumentNode.Descendants(@"li").Where(o => o.GetAttributeValue("id", "") == "vip-seller-location");
            if (documentNode.Count() > 0)
            {
                var link = documentNode.First().Descendants("a");
                if (link.Count() > 0)
                {
                    var node = link.First();
                    if (node != null)
                    {
                        value = "on";
                    }
                }
            }

            return new HttpValue("showOnMap", value);
        }

        /// <summary>
        /// Returns the value containing outside country key and value for the given html document.
        /// </summary>
        private static HttpValue GetForeignLocation(HtmlDocument htmlDoc)
        {
            //note: sets whether the foreign location attribute should be filled in and what with. It will use this value in the city field, as there is no other location field to use
            var value = "";
            // The path drills down from the seller-location item to its first h3 and then to that
            // heading's first span. A missing level leaves the value empty.
            var documentNode = htmlDoc.DocumentNode.Descendants(@"li").Where(o => o.GetAttributeValue("id", "") == "vip-seller-location");
            if (documentNode.Count() > 0)
            {
                documentNode = documentNode.First().Descendants("h3");
                if (documentNode.Count() > 0)
                {
                    documentNode = documentNode.First().Descendants("span");
                    if (documentNode.Count() > 0)
                    {
                        var node = documentNode.First();
                        if (node != null)
                        {
                            if (node.InnerText.Contains(@"Buitenland"))
                            {
                                // Only text containing "Buitenland" counts as foreign, and the
                                // part before the first comma is kept. For example, "Valencia,
                                // Buitenland" gives "Valencia".
                                value = node.InnerText.Split(',')[0];
                            }
                        }
                    }
                }
            }
            if (value != "")
                return new HttpValue("contactInformation.foreignCity", value);
            // Null is returned rather than an empty value, so callers must skip or filter it
            // before adding it to a form.
            return null;
        }


        /// <summary>
        /// Retieves all advert image links in the highest available resolution.
        /// </summary>
        private static List<Uri> GetImageLinks(HtmlDocument htmlDoc)
        {
            var imageLinks = new List<Uri>();
            //get the image links so they can be downloaded later. See 'imagedownloader' region.
            var htmlNodeimageLinks = htmlDoc.DocumentNode.Descendants(@"div").Where(o => o.GetAttributeValue("id", "") == "vip-carousel" && o.GetAttributeValue("class", "") == "carousel-container").FirstOrDefault(); ;
            if (htmlNodeimageLinks != null)
            {
                var links = htmlNodeimageLinks.GetAttributeValue("data-images-xl", "").Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var split in links)
                {
                    var link = split;
                    if (link.EndsWith("&"))
                        link = link.Remove(split.Length - 1);
                    imageLinks.Add(new Uri("http://" + link));
                }

            }
            return imageLinks;
        }

        /// <summary>
        /// Returns the title from the given html document.
        /// </summary>
        private static string GetAdvertTitle(HtmlDocument htmlDoc)
        {
            //note: returns the title of current item.

            var htmlNodeTitle = htmlDoc.DocumentNode.Descendants(@"div").Where(o => o.GetAttributeValue("class", "") == "input-wrapper").First().Descendants("div").Where(o => o.GetAttributeValue("class", "") == "display-field" && o.GetAttributeValue("id", "") == "title").First();
            ;
            return htmlNodeTitle.InnerText;
        }

        /// <summary>
        /// Returns the value containing the sellers phone number from the given html document.
        /// </summary>
        private static HttpValue GetPhoneNumber(HtmlDocument htmlDoc)
        {
            //collect telephone number if present
            string telephone = string.Empty;
            // The hidden seller phone input on the ad page takes priority over the profile.
            var htmlNodeTelephone = htmlDoc.DocumentNode.Descendants(@"input").Where(o => o.GetAttributeValue("id", "") == "sellerPhoneNumber").FirstOrDefault();
            ;
            if (htmlNodeTelephone != null)
                telephone = htmlNodeTelephone.GetAttributeValue("value", telephone);

            //default to profile phonenumber if none is present on the advert
            else
            {
                int number = 0;
                // The profile number is only used when it parses as an Int32. Digits such as
                // "0123456789" pass, while a number with spaces, a plus sign or more than ten
                // digits leaves the value empty.
                if (int.TryParse(WebsiteHandler.Instance.LoggedInUser.UserProfileData.PhoneNumber, out number))
                    telephone = WebsiteHandler.Instance.LoggedInUser.UserProfileData.PhoneNumber;
            }

            return new HttpValue("contactInformation.phoneNumber", telephone);
        }

        /// <summary>
        /// Returns the advert description from the given html document.
        /// </summary>
        private static string GetAdvertDescription(HtmlDocument htmlDoc)
        {
            // The inner HTML, with its markup kept, goes through a UTF-8 encode and decode, which
            // yields the same text for ordinary strings. First() throws when the
            // "vip-ad-description" div is missing.
            var encoding = Encoding.GetEncoding("utf-8");

            var htmlNodeDescription = htmlDoc.DocumentNode.Descendants(@"div").Where(o => o.GetAttributeValue("id", "") == "vip-ad-description").First();
            var descriptionBytes = encoding.GetBytes(htmlNodeDescription.InnerHtml);
            string description = encoding.GetString(descriptionBytes, 0, descriptionBytes.Length);
            return description;
        }

        /// <summary>
        /// Returns a collection containing all pricing attributes from the given html document.
        /// </summary>
        private static HttpValueCollection GetPriceAttributes(HtmlDocument htmlDoc)
        {
            var attributes = new HttpValueCollection();
            // Names listed here are skipped by the loop, which stops the free-advert defaults from
            // being overwritten. This only helps for names that come after "price.typeValue" in
            // PricingOptions.
            var usedValues = new List<string>();
            //note: all pricing related post attributes. Also clears irrelevant price info.
            foreach (var formInput in AdvertDataConstants.PricingOptions)
            {
                if (usedValues.Contains(formInput)) { continue; }
                HtmlNode node = null;

                //handle radiobutton option uniqueness: sarched for checked
                if (formInput.Equals("price.bidding"))
                {
                    var inputNodes = htmlDoc.DocumentNode.Descendants(@"input").Where(o => o.GetAttributeValue("name", "") == formInput);
                    foreach (var option in inputNodes)
                    {
                        if (option.GetAttributeValue("checked", "unchecked") == "")
                        {
                            node = option;
                            break;
                        }
                    }
                }
                else
                {
                    //handle others
                    var inputNodes = htmlDoc.DocumentNode.Descendants(@"input").Where(o => o.GetAttributeValue("name", "") == formInput);
                    if (inputNodes.Count() > 0)
                        node = inputNodes.First();
                }

                // Every pricing option is always added, with "" when no input carries that name,
                // so the form has a fixed set of price keys.
                var value = node == null ? "" : node.GetAttributeValue("value", "");
                attributes.Add(new HttpValue(formInput, value));

                //if advert is gratis or contact remove unused data
                if (formInput.Equals("price.typeValue") && value == AdvertType.GratisAdvertentie.ToString())
                {
                    usedValues.Add(@"price.bidding");
                    usedValues.Add(@"price.value");
                    attributes.Add(new HttpValue("price.bidding", "free-bidding"));
                    attributes.Add(new HttpValue("price.value", ""));
                }
            }

            //note: fine-tune of some of the pricing options post. This is required because of 'multiple of same name' datafields.
            //It is likely the wrong value will be picked up and posted up.
            var docNode = htmlDoc.DocumentNode.Descendants(@"input").Where(o => o.GetAttributeValue("class", "") == "interactionPriceRadioButton");
            if (docNode != null && docNode.Count() > 0)
            {
                foreach (var inputNode in docNode)
                {

                    if (inputNode.GetAttributeValue("checked", "unchecked") == "")
                    {
                        attributes.Add(new HttpValue(inputNode.GetAttributeValue("name", ""), inputNode.GetAttributeValue("value", "")));
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// Returns a collection containing the dynamic attributes from the given html document.
        /// </summary>
        private static HttpValueCollection GetDynamicAdvertAttributes(HtmlDocument htmlDoc)
        {
            var attributes = new HttpValueCollection();

            #region dynamicAttributes

            // The class must equal "attribute" exactly, so the "attribute with-unit" divs handled
            // elsewhere are not matched here. Every input with a non-empty name and value is
            // taken, whether or not it is checked.
            var docNode = htmlDoc.DocumentNode.Descendants(@"div").Where(o => o.GetAttributeValue("class", "") == "attribute");
            if (docNode != null && docNode.Count() > 0)
            {
                foreach (var node in docNode)
                {
                    foreach (var input in node.Descendants("input"))
                    {
                        var name = input.GetAttributeValue("name", "");
                        var value = input.GetAttributeValue("value", "");
                        //get unique value from headernode
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                        {
                            attributes.Add(new HttpValue(name, value));
                        }
                    }
                }
            }

            #endregion


            return attributes;
        }

        /// <summary>
        /// Returns a collection containing the paypal attribute from the given html document. 
        /// </summary>
        private static HttpValueCollection GetPaypalAttributes(HtmlDocument htmlDoc)
        {
            var attributes = new HttpValueCollection();
            //note: checks if paypal has been set to 'on' and updates the post string accordingly.
            var docNode = htmlDoc.DocumentNode.Descendants(@"input").Where(o => o.GetAttributeValue("name", "") == "acceptPaypal");
            // First() throws when the page has no "acceptPaypal" input. When the box is not
            // checked, the collection stays empty instead of carrying an "off" value.
            var htmlPaypalNode = docNode.First();
            bool allowPaypal = htmlPaypalNode.GetAttributeValue("checked", "unchecked") == "";
            if (allowPaypal)
            {
                attributes.Add(new HttpValue("acceptPaypal", "on"));
            }

            return attributes;
        }

        /// <summary>
        /// Returns a collection containing the delivery attributes from the given html document. 
        /// </summary>
        private static HttpValueCollection GetDeliveryAttributes(HtmlDocument htmlDoc)
        {
            var attributes = new HttpValueCollection();

            //note: sets the shipping method that the site requires. (this works.)
            var htmlNodeScripts = htmlDoc.DocumentNode.Descendants(@"html").First().Descendants(@"body").First().Descendants(@"script").ToList();
            if (htmlNodeScripts.Count > 15)
            {
                var sellerDetails = htmlNodeScripts[15];

                // The script text is split on ", " and element 12 is taken as a comma-separated
                // list of key:value pairs. An entry without a colon would throw at dSplit[1].
                var all = sellerDetails.InnerHtml.StripHtml().Split(new[] { ", " }, StringSplitOptions.None);
                if (all.Count() > 12)
                {
                    var deliveryMethods = all[12].Split(',');
                    foreach (var delivery in deliveryMethods)
                    {
                        var dSplit = delivery.Split(':');
                        // Spaces, newlines, quotes and closing braces are stripped. For example,
                        // the entry ` price: "3"}` gives the key "shippingDetails.price" with the
                        // value "3".
                        var key = @"shippingDetails." + dSplit[0].Replace(" ", "").Replace("\n", "");
                        var value = dSplit[1].Replace(" ", "").Replace("\n", "").Replace("\"", "").Replace("}", "");

                        // An entry mentioning "Ophalen" or "Verzenden" is replaced by the delivery
                        // option. For example, `type: "Ophalen of Verzenden"` becomes attribute[8]
                        // with OphalenOfVerzenden; "of" is tested before "Verzenden", so a text
                        // naming both maps to the combined option.
                        if (dSplit.Last().Contains("Ophalen") || dSplit.Last().Contains("Verzenden"))
                        {
                            key = @"attribute[8]";
                            value = DeliveryOption.Ophalen.ToString();
                            if (dSplit.Last().Contains("of"))
                                value = DeliveryOption.OphalenOfVerzenden.ToString();
                            else if (dSplit.Last().Contains("Verzenden"))
                                value = DeliveryOption.Verzenden.ToString();
                        }

                        attributes.Add(new HttpValue(key, value));
                    }
                }
            }

            return attributes;
        }

        public static void CleanUpLocalCache()
        {
            // The calls below block on Result, so this runs synchronously on the calling thread.
            var userDirectory = WebsiteHandler.Instance.LoggedInUser.GetUserDirectory;

            if (FileSystem.Current.LocalStorage.CheckExistsAsync(userDirectory).Result == ExistenceCheckResult.FolderExists)//root
            {
                var remoteDir = FileSystem.Current.LocalStorage.GetFolderAsync(userDirectory).Result;
                var dirs = remoteDir.GetFoldersAsync().Result;
                var advertsIds = WebsiteHandler.Instance.LoggedInUser.Adverts.Select(x => x.Folder);

                // A folder is kept only if the last segment of its path equals some advert's Folder
                // value. Every other subfolder of the user directory is
                // deleted, including folders that are not advert folders.
                var toRemove = dirs.Where(x => !advertsIds.Contains(x.Path.Split(Path.DirectorySeparatorChar).ToList().Last()));
                foreach (var dir in toRemove)
                {
                    // DeleteAsync is started for each folder without waiting, so the method
                    // returns before the deletions finish.
                    dir.DeleteAsync();
                }
            }
        }

        private static void UpdateLocalCache(string olditemId, string newAdvertId)
        {
            //note: somehow if upload is succesful but data extraction from api fails, newAdvertId return errored and folders are deleted!!
            if (newAdvertId == "") return;
            // The paths are built by plain concatenation, so GetUserDirectory must already end
            // with a separator.
            var oldpath = WebsiteHandler.Instance.LoggedInUser.GetUserDirectory + olditemId;
            var newpath = WebsiteHandler.Instance.LoggedInUser.GetUserDirectory + newAdvertId;
            if (FileSystem.Current.LocalStorage.CheckExistsAsync(oldpath).Result == ExistenceCheckResult.FolderExists)
            {
                (AdvertentiesViewModel as AdvertentiesViewModel).Move(oldpath, newpath);
            }
        }

        public static void SendAdvertToRefresher(Advertentie advert, bool confirmed = false)
        {

            // Nothing is sent while the user is logged off.
            if (WebsiteHandler.Instance.LoggedInUser.LoggedOn == false) return;
            // The API JSON is trimmed to start at its "title" key before being HTML-encoded into
            // the form.
            var jsonAdvert = ConvertToJsonAdvertString(advert.AdvertFromApi);
            var frm = new HttpValueCollection();
            frm.Add("tag", "processadvert");
            frm.Add("email", WebsiteHandler.Instance.LoggedInUser.Email);
            frm.Add("advert", jsonAdvert.EncodeHTML());
            frm.Add("title", advert.Title.EncodeHTML());
            // The flag is sent as "1" or "0".
            frm.Add("confirmed", Convert.ToInt32(confirmed).ToString());
            WebsiteHandler.Post("http://refresher.example/index.php", frm, PostType.HTML, null);
        }
        #endregion



    }
}
