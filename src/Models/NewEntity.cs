/*
 * Models a new customer registration: a password paired with an entity. The entity carries an
 * email, a list of names, a list of labeled phones, an address with any number of street lines, a
 * dealer flag and a customer ID.
 */
using System.Collections.Generic;

namespace WebServices.Models
{
    internal class NewEntity
    {
        public Entity Customer { get; set; }
        public string Password { get; set; }
    }

    internal class Phone
    {
        public string Label { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public string Extension { get; set; }
    }

    internal class Address
    {
        public List<string> Streets { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
    }

    internal class Entity
    {
        public string Email { get; set; }
        public List<string> Names { get; set; }
        public List<Phone> Phones { get; set; }
        public Address Address { get; set; }
        public bool IsDealer { get; set; }
        public string CustomerId { get; set; }

        /// <summary>
        /// As with SimpleEntity, an entity is valid when it names its customer.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(CustomerId);
        }
    }
}
