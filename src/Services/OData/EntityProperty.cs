/*
 * Results of translating a selected item: a value property goes straight into the resource, and a
 * deferred one writes itself later through the ODataWriter.
 */
using Microsoft.OData;
using Microsoft.OData.UriParser;
using Belrelor;
using System;

namespace WebServices.Services.OData {
    abstract class EntityProperty { }

    class EntityValueProperty : EntityProperty {

        public ODataProperty Property { get; set; }
    }

    class EntityDeferredProperty : EntityProperty {

        public Action<ODataWriter> Finish { get; set; }
    }
}
