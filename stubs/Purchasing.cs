// Stand-in for Unity IAP's Product (UnityEngine.Purchasing): the product id and its receipt.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id;
	}

	public class Product
	{
		public ProductDefinition definition;
		public string receipt;
	}
}
