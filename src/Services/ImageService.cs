/*
 * Accepts an uploaded image as base64 text, re-encodes it as PNG and files it as a new image
 * record. Route sends "AddImage", in any letter case, to AddImage; null data or any other method
 * gets a Bad Request error.
 */
using Newtonsoft.Json.Linq;
using Brirero.Pilot.DocumentScanner;
using Belrelor;
using System.Drawing;
using System.IO;
using System.Security.Claims;
using WebServices.Models;

namespace WebServices.Services
{
	class ImageService : IWebService
	{
		public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
		{
			if (data == null)
			{
				return Responses.CreateError("Bad Request");
			}

			else if (method.Equals("AddImage", System.StringComparison.InvariantCultureIgnoreCase)) return AddImage(pws, data);
			return Responses.CreateError("Bad Request");
		}

		/// <summary>
		/// Checks that the name and bytes are present, creates an image record, decodes the image
		/// with System.Drawing and saves it as PNG for FillData, then hands the record to
		/// FileImage.
		/// </summary>
		private string AddImage(ManagedPWS pws, JToken data)
		{
			var imageData = data.ToObject<ImageData>();
			if (imageData == null)
			{
				return Responses.CreateError(ImageStatusCode.BadRequest, "No data given");
			}
			else if (string.IsNullOrEmpty(imageData.Name))
			{
				return Responses.CreateError(ImageStatusCode.BadRequest, "No name given");
			}
			else if (string.IsNullOrEmpty(imageData.ImageBytes))
			{
				return Responses.CreateError(ImageStatusCode.BadRequest, "No image bytes given");
			}

			var imageMMD = ManagedMMD.MakeMMD(pws.dbapl, ManagedGlobalDatabases.ImageFile(pws.dbapl));
			var bytes = System.Convert.FromBase64String(imageData.ImageBytes);
			try
			{
				using (var ms = new MemoryStream(bytes))
				{
					// With validateImageData set to true, FromStream checks the data, so bytes
					// that are not an image throw and reach the catch below.
					using var image = Image.FromStream(ms, false, true);
					using (var memStream = new MemoryStream())
					{
						image.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
						var imageBytes = memStream.ToArray();
						ImageScanningService.FillData(imageMMD, imageBytes, imageData.Name, imageData.Description, "png");
					}
				}
			}
			catch (System.Exception)
			{
				// The record made above will not be filed, so it is freed here.
				ManagedMMD.FreeMMD(imageMMD.Native);
				return Responses.CreateError(ImageStatusCode.BadRequest, "Not an image");
			}

			Belrelor.Image.ImageManagementService.FileImage(pws, imageMMD);
			return Responses.Success;
		}
	}
}
