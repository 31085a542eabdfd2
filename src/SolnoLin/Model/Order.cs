/*
 * Data shapes for reading order records from JSON and for building a payment request body. Each
 * property is bound to a camelCase JSON name through JsonProperty. Renaming a C# property keeps
 * the wire name, but changing the attribute string breaks the mapping. An Order holds a Customer,
 * which holds a ShippingAddress, plus an OrderValue money breakdown. OrderItem describes one line,
 * and PaypalHereOrder is built from an amount. No type computes or checks values; they only carry
 * what the JSON holds.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolnoLin.Model
{
    public class Order
    {
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("orderChannelTypeId")]
        public int OrderChannelTypeId { get; set; }

        [JsonProperty("orderStatusTypeId")]
        public int OrderStatusTypeId { get; set; }

        /// <summary>
        /// Typed as DeliveryType rather than int, so the JSON value must convert to that type or
        /// deserialization of the whole order fails.
        /// </summary>
        [JsonProperty("orderDeliveryTypeId")]
        public DeliveryType OrderDeliveryTypeId { get; set; }

        [JsonProperty("orderPickupStatusTypeId")]
        public OrderPickupStatusType OrderPickupStatusTypeId { get; set; }

        [JsonProperty("isDirect")]
        public bool IsDirect { get; set; }

        [JsonProperty("buyerPaid")]
        public bool BuyerPaid { get; set; }

        [JsonProperty("isInternational")]
        public bool IsInternational { get; set; }

        [JsonProperty("presaleStatusTypeId")]
        public int PresaleStatusTypeId { get; set; }

        /// <summary>
        /// Non-nullable: a missing field leaves DateTime.MinValue, and an explicit JSON null makes
        /// deserialization throw.
        /// </summary>
        [JsonProperty("orderedOn")]
        public DateTime OrderedOn { get; set; }

        [JsonProperty("modifiedOn")]
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// Left null when the JSON has no customer object, so reading Customer.ShippingAddress
        /// needs a null check.
        /// </summary>
        [JsonProperty("customer")]
        public Customer Customer { get; set; }

        [JsonProperty("orderValue")]
        public OrderValue OrderValue { get; set; }

        [JsonProperty("productCount")]
        public int ProductCount { get; set; }
    }

    public class ShippingAddress
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("address2")]
        public string Address2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }

    public class Customer
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("shippingAddress")]
        public ShippingAddress ShippingAddress { get; set; }
    }

    /// <summary>
    /// Amounts use decimal so money values keep exact cents. The six figures are read
    /// independently, and no sum between them is enforced here.
    /// </summary>
    public class OrderValue
    {
        [JsonProperty("product")]
        public decimal Product { get; set; }

        [JsonProperty("shipping")]
        public decimal Shipping { get; set; }

        [JsonProperty("tax")]
        public decimal Tax { get; set; }

        [JsonProperty("gross")]
        public decimal Gross { get; set; }

        [JsonProperty("fees")]
        public decimal Fees { get; set; }

        [JsonProperty("net")]
        public decimal Net { get; set; }
    }

    /// <summary>
    /// Price and Quantity are kept separate; nothing here multiplies them into a line total.
    /// </summary>
    public class OrderItem
    {
        [JsonProperty("skuId")]
        public long SkuId { get; set; }

        [JsonProperty("storePriceCustomId")]
        public long StorePriceCustomId { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        // per documention, will be the card name
        [JsonProperty("productName")]
        public string ProductName { get; set; }

        // per documentation, this will be teh card set
        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("condition")]
        public string Condition { get; set; }

        /// <summary>
        /// The condition text and its id are both kept and never compared, so they can disagree if
        /// the JSON does.
        /// </summary>
        [JsonProperty("conditionId")]
        public Condition ConditionId { get; set; }

        [JsonProperty("printing")]
        public string Printing { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("rarity")]
        public string Rarity { get; set; }

        /// <summary>
        /// Kept alongside the Printing text; neither is derived from the other.
        /// </summary>
        [JsonProperty("isFoil")]
        public bool IsFoil { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("isCustom")]
        public bool IsCustom { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("mainImageUrl")]
        public string MainImageUrl { get; set; }

        /// <summary>
        /// Per docs:  "The product image Url on the store."  i.e., a photo from the seller
        ///             this can be null
        /// </summary>
        [JsonProperty("productImageUrl")]
        public string ProductImageUrl { get; set; }

        /// <summary>
        /// Null when the field is absent, so iterate only after a null check.
        /// </summary>
        [JsonProperty("additionalImageUrls")]
        public IEnumerable<string> AdditionalImageUrls { get; set; }
        
    }

    /// <summary>
    /// Built in code and serialized outward; only the amount varies between instances.
    /// </summary>
    public class PaypalHereOrder
    {
        [JsonProperty("orderAmount")]
        public decimal OrderAmount { get; set; }

        /// <summary>
        /// Expression-bodied and getter-only, so serialization always writes this same string and
        /// any incoming value is discarded.
        /// </summary>
        [JsonProperty("paypalInvoiceNumber")]
        public string PaypalInvoiceNumber => "PAYLATERPAYMENT";

        public PaypalHereOrder(decimal orderAmount)
        {
            this.OrderAmount = orderAmount;
        }
    }
}
