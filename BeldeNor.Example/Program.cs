/*
 * Builds a fresh SQLite file with a Customer table, a CustomerOrder table that references it and a
 * vOrderLine view joining the two, then passes its connection string to DataHelper and runs each
 * DataHelper operation in turn, printing what comes back. The property names of the three classes
 * match the column names created in CreateDatabase. Main's order matters: customers are saved
 * before the order that takes ann.Id, the order is changed before it is read back, and it is
 * deleted last so the final child count follows the delete.
 */
using System;
using System.IO;
using BeldeNor.DataAccess;
using Mono.Data.Sqlite;
using ServiceStack.DataAnnotations;

namespace BeldeNor.Example
{
    /// <summary>
    /// A customer: the parent table.
    /// </summary>
    [Alias("Customer")]
    public class Customer
    {
        /// <summary>
        /// Nullable so that objects built in Main can leave the key unset before they are first
        /// passed to Change.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
    }

    /// <summary>
    /// An order of a customer: the child table.
    /// </summary>
    [Alias("CustomerOrder")]
    public class CustomerOrder
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        /// <summary>
        /// Matches the REFERENCES clause on CustomerId in CreateDatabase.
        /// </summary>
        [References(typeof(Customer))]
        public int? CustomerId { get; set; }
        public string Item { get; set; }
        public int? Quantity { get; set; }
    }

    /// <summary>
    /// A row of the view vOrderLine: an order with its customer's name.
    /// </summary>
    public class OrderLine
    {
        /// <summary>
        /// These names equal the column aliases in the vOrderLine view.
        /// </summary>
        public int? OrderId { get; set; }
        public string CustomerName { get; set; }
        public string Item { get; set; }
        public int? Quantity { get; set; }
    }

    /// <summary>
    /// Makes a SQLite database with two related tables and a view, and runs each DataHelper call
    /// on it, printing what comes back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Makes the database file anew and returns its connection string.
        /// </summary>
        public static string CreateDatabase(string path)
        {
            // File.Delete raises no error when the file is absent, so a first run works, and
            // removing an old file keeps the CREATE statements from meeting existing tables.
            File.Delete(path);
            string connectionString = "Data Source=" + path;
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // All three statements share one command text separated by semicolons; the
                    // view comes last because it selects from both tables.
                    command.CommandText =
                        "CREATE TABLE [Customer] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] TEXT, [City] TEXT);" +
                        "CREATE TABLE [CustomerOrder] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [CustomerId] INTEGER REFERENCES [Customer]([Id]), [Item] TEXT, [Quantity] INTEGER);" +
                        "CREATE VIEW [vOrderLine] AS SELECT o.[Id] AS [OrderId], c.[Name] AS [CustomerName], o.[Item], o.[Quantity] FROM [CustomerOrder] o JOIN [Customer] c ON c.[Id] = o.[CustomerId];";
                    command.ExecuteNonQuery();
                }
            }
            return connectionString;
        }

        public static void Main(string[] args)
        {
            // With no argument, the database goes into the temp folder under a fixed name, so each
            // run replaces the previous one.
            string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "BeldeNorExample.db");
            DataHelper.InitDataHelper(CreateDatabase(path));

            var ann = new Customer { Name = "Ann", City = "Oslo" };
            var bob = new Customer { Name = "Bob", City = "Bergen" };
            // ann.Id is read when the order is built below, so both customers are passed to Change
            // first.
            DataHelper.Change(ref ann);
            DataHelper.Change(ref bob);
            var order = new CustomerOrder { CustomerId = ann.Id, Item = "Relay", Quantity = 2 };
            DataHelper.Change(ref order);
            Console.WriteLine("Inserted customers {0} and {1}, order {2}", ann.Id, bob.Id, order.Id);

            order.Quantity = 5;
            DataHelper.Change(ref order);
            Console.WriteLine("Updated order {0} to quantity {1}", order.Id, DataHelper.GetByPK<CustomerOrder>(order.Id).Quantity);

            foreach (var customer in DataHelper.Select<Customer>(c => c.City == "Bergen"))
            {
                Console.WriteLine("Select by predicate (City == Bergen): {0}", customer.Name);
            }
            // Only City is set in this example object; Name and Id stay null.
            foreach (var customer in DataHelper.Select(new Customer { City = "Oslo" }))
            {
                Console.WriteLine("Select by example (City = Oslo): {0}", customer.Name);
            }
            Console.WriteLine("GetByPK({0}): {1}", bob.Id, DataHelper.GetByPK<Customer>(bob.Id).Name);
            Console.WriteLine("GetParent of order {0}: {1}", order.Id, DataHelper.GetParent<Customer, CustomerOrder>(order).Name);
            foreach (var child in DataHelper.GetChild<CustomerOrder, Customer>(ann))
            {
                Console.WriteLine("GetChild of {0}: {1} x {2}", ann.Name, child.Quantity, child.Item);
            }
            foreach (var line in DataHelper.SelectByView(new OrderLine { CustomerName = "Ann" }))
            {
                Console.Write("SelectByView (vOrderLine): " + Common.ClasstoSting(line));
            }

            DataHelper.Delete(order);
            // The child count is taken after Delete, so it reflects the removed order.
            Console.WriteLine("Deleted order {0}; orders of {1} left: {2}", order.Id, ann.Name, DataHelper.GetChild<CustomerOrder, Customer>(ann).Count);
        }
    }
}
