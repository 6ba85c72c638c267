/*
 * Holds the per-request state shared by the OData builders. This covers the database cursor used
 * to load related records, lookups from a string key, entity set and entity type to their
 * FileEntry, and the signed-in user, which the ownership filter receives together with the
 * context.
 */
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;
using System.Collections.Generic;
using System.Security.Claims;
using WebServices.Models;

namespace WebServices.Services.OData {
    class PilotODataContext {

        public PilotODataContext(ushort dbcur, Dictionary<string, FileEntry> fileEntries, Dictionary<IEdmEntitySet, FileEntry> setsToFileEntry, Dictionary<IEdmEntityType, FileEntry> entityToFileEntry, ClaimsPrincipal user) {
            this.DBcur = dbcur;
            this.FileEntries = fileEntries;
            this.SetsToFileEntry = setsToFileEntry;
            this.EntityToFileEntry = entityToFileEntry;
            this.User = user;
        }

        public ushort DBcur { get; }
        public Dictionary<IEdmEntitySet, FileEntry> SetsToFileEntry { get; }
        public Dictionary<IEdmEntityType, FileEntry> EntityToFileEntry { get; }
        public Dictionary<string, FileEntry> FileEntries { get; }
        public ClaimsPrincipal User { get; }
    }
}
