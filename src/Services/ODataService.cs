/*
 * Builds an OData EDM model from raw file-entry lists at construction, writes it under DataModel
 * as JSON and CSDL, and answers "get" and "GetMetaData" requests against it. Get resolves the
 * request URL against a fixed root and parses it with ODataUriParser. It then passes each path
 * segment through a chain of translators seeded with a context holding the database handle, the
 * lookup maps and the caller's claims. The last translator writes the result through an
 * ODataMessageWriter into memory, and that output is returned inside a success response.
 */
using System;
using System.IO;
using System.Text;
using Belrelor;
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.OData;
using Microsoft.OData.UriParser;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Microsoft.OData.Edm.Validation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebServices.Services.OData;
using WebServices.Native;

namespace WebServices.Services
{
	class ODataService : IWebService
	{
		/// <summary>
		/// Incoming URLs are resolved relative to this root, and the writers use it for generated
		/// links.
		/// </summary>
		private static readonly Uri serviceRoot = new Uri("pilot://odata/v1/");

		IEdmModel edmModel;
		Dictionary<IEdmEntitySet, FileEntry> setsToFileEntry;
		Dictionary<IEdmEntityType, FileEntry> entityToFileEntry;


		/// <summary>
		/// Passed empty to ODataBuilder, which fills it; the same dictionary is then handed to
		/// every PilotODataContext.
		/// </summary>
		Dictionary<string, FileEntry> entityTypes;

		public ODataService(Dictionary<string, System.Collections.Generic.List<FileEntry>> rawEntityTypes)
		{
			// Exceptions from building or file writing are printed to the console and not
			// rethrown; fields assigned after the failing step stay unset.
			try
			{
				this.entityTypes = new Dictionary<string, FileEntry>();
				var builder = new ODataBuilder(this.entityTypes);
				this.edmModel = builder
					.BuildCommonTypes()
					.BuildDefaultContainer()
					.BuildEntities(rawEntityTypes)
					.BuildEntityRelations()
					.BuildSets()
					.GetModel();

				// Both lookup maps are taken from the builder after GetModel has run the full
				// chain.
				this.setsToFileEntry = builder.SetsToFileEntry;
				this.entityToFileEntry = builder.EntityToFileEntry;

				// Relative paths resolve against the process working directory.
				if (!Directory.Exists("DataModel"))
				{
					Directory.CreateDirectory("DataModel");
				}
				builder.SaveJson(Path.Combine("DataModel", "PilotTables.json"));
				WriteModelToCsdl(this.edmModel, Path.Combine("DataModel", "csdl.xml"));
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		private static void WriteModelToCsdl(IEdmModel model, string fileName)
		{
			var xws = new System.Xml.XmlWriterSettings();
			xws.Indent = true;
			xws.IndentChars = "   ";
			using (var writer = System.Xml.XmlWriter.Create(fileName, xws))
			{
				IEnumerable<EdmError> errors;
				// TryWriteCsdl reports failure through its return value and error list instead of
				// throwing.
				CsdlWriter.TryWriteCsdl(model, writer, CsdlTarget.OData, out errors);
			}
		}

		public string Route(ManagedPWS pws, string method, JToken data, ClaimsPrincipal claimsPrincipal)
		{
			if (method == "get")
			{
				return this.Get(pws, data, claimsPrincipal);
			}
			else if (method == "GetMetaData")
			{
				return this.GetMetadata(claimsPrincipal);
			}
			return Responses.CreateError("No matching method for " + method);
		}

		public string GetMetadata(ClaimsPrincipal claimsPrincipal)
		{
			var stream = new MemoryStream();
			var message = new InMemoryMessage();
			message.Stream = stream;

			var writerSettings = new ODataMessageWriterSettings();

			// The model is passed so the writer can produce the metadata document.
			var writer = new ODataMessageWriter((IODataResponseMessage)message, writerSettings, this.edmModel);
			writer.WriteMetadataDocument();

			return Responses.CreateSuccess(
				new JValue(Encoding.UTF8.GetString(stream.ToArray()))
			);
		}

		public string GetServiceDocument(ClaimsPrincipal claimsPrincipal)
		{
			var stream = new MemoryStream();
			var message = new InMemoryMessage
			{
				Stream = stream
			};

			var writerSettings = new ODataMessageWriterSettings
			{
				ODataUri = new ODataUri
				{
					ServiceRoot = serviceRoot
				}
			};


			var serviceDocument = ODataUtils.GenerateServiceDocument(this.edmModel);
			// Created without the model; the service document is generated from the model
			// beforehand, and ServiceRoot sets the base for its links.
			var writer = new ODataMessageWriter((IODataResponseMessage)message, writerSettings);
			writer.WriteServiceDocument(serviceDocument);

			return Responses.CreateSuccess(
				new JValue(Encoding.UTF8.GetString(stream.ToArray()))
			);
		}

		private string Get(ManagedPWS pws, JToken data, ClaimsPrincipal claimsPrincipal)
		{
			try
			{
				// Parse the url to get relevant segments
				var url = data.ToString();
				var uri = new Uri(serviceRoot, url);
				var parser = new ODataUriParser(this.edmModel, serviceRoot, uri);
				var uriResult = parser.ParseUri();

				RootPathTranslator topProcessor;
				topProcessor = new StartTranslator(
					new PilotODataContext(
						pws.dbapl,
						this.entityTypes,
						this.setsToFileEntry,
						this.entityToFileEntry,
						claimsPrincipal
					)
				);
				foreach (var segment in uriResult.Path)
				{
					// Each segment returns the translator for the next step; null means the
					// segment did not resolve, so the request stops with an error naming it.
					topProcessor = segment.TranslateWith(topProcessor);
					if (topProcessor == null)
					{
						return Responses.CreateError("Could not find identifier " + segment.Identifier);
					}
				}
				var stream = new MemoryStream();
				var message = new InMemoryMessage();
				message.Stream = stream;

				var writerSettings = new ODataMessageWriterSettings
				{
					ODataUri = new ODataUri
					{
						ServiceRoot = serviceRoot
					}
				};

				var writer = new ODataMessageWriter((IODataResponseMessage)message, writerSettings, this.edmModel);
				topProcessor.RunInContext(uriResult, writer);

				// The writer leaves the stream at its end, so it is rewound before reading. The
				// output is parsed as JSON so the response embeds an object rather than a string.
				stream.Seek(0, SeekOrigin.Begin);

				return Responses.CreateSuccess(JToken.ReadFrom(new JsonTextReader(new StreamReader(stream))));
			}
			catch (Exception e)
			{
				// Parsing, translation and writing errors all become an error response carrying
				// the exception message.
				return Responses.CreateError(e.Message);
			}
		}
	}
}
