/*
 * Builds an IProduct object at run time and prints its default name and price. Main then sets the
 * product's values, makes a second IProduct from a plain ProductRow, and clones the first product,
 * printing both results.
 */
using System;
using System.ComponentModel;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.ARLive.Dynamic.Resolver;
using VALNEVIK.Huxley.API.Core;

namespace Example
{
    public interface IProduct
    {
        [DefaultValue("unnamed")]
        string Name { get; set; }

        /// <summary>
        /// Getter only, so Main changes the price through Price.Value rather than by replacing the
        /// amount.
        /// </summary>
        IMutableAmount Price { get; }
    }

    public class ProductRow
    {
        public string Name { get; set; }
        /// <summary>
        /// A plain decimal, while IProduct exposes an amount, so Copy has to carry this number into
        /// Price.Value.
        /// </summary>
        public decimal Price { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            // Clones are deserialized, so the generated assemblies must be resolvable by name.
            AppDomain.CurrentDomain.AssemblyResolve += new DynamicAssemblyResolver().ResolveEventHandler;

            var product = ARLiveDynamicType<IProduct>.NewInstance();
            Console.WriteLine("Default: {0} at {1}", product.Name, product.Price.Value);

            product.Name = "Lamp";
            product.Price.Value = 12.5m;

            // The type arguments are the source type, then the contract twice.
            var copied = new ProductRow {Name = "Chair", Price = 49.9m}.Copy<ProductRow, IProduct, IProduct>();
            Console.WriteLine("Copied: {0} at {1}", copied.Name, copied.Price.Value);

            var cloned = ProjectionCloneUtility.Clone(product);
            Console.WriteLine("Cloned: {0} at {1}", cloned.Name, cloned.Price.Value);
        }
    }
}
