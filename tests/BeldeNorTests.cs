using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BeldeNor;
using BeldeNor.DataAccess;
using BeldeNor.Example;
using ServiceStack.DataAnnotations;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Stands for a control whose thread may or may not be the caller's.
        /// </summary>
        private class Target : ISynchronizeInvoke
        {
            /// <summary>
            /// Set by the test to choose between marshalling and running directly.
            /// </summary>
            public bool InvokeRequired { get; set; }
            public int Invoked { get; private set; }

            /// <summary>
            /// Counts the marshalled calls and runs each one synchronously.
            /// </summary>
            public object Invoke(Delegate method, object[] args)
            {
                Invoked++;
                return method.DynamicInvoke(args);
            }

            /// <summary>
            /// The tests expect InvokeIfRequired to use Invoke only; these throw if it does
            /// otherwise.
            /// </summary>
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }
            public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The value properties take 1+1+2+4+2+4 = 14 bytes in declaration order; the string takes
        /// no bytes.
        /// </summary>
        public class Packet
        {
            public byte A { get; set; }
            public sbyte B { get; set; }
            public ushort C { get; set; }
            public uint D { get; set; }
            public short E { get; set; }
            public float F { get; set; }
            public string Skipped { get; set; }
        }

        [Fact]
        public void GetCOMPortsListsCom1To64InOrder()
        {
            var ports = Common.GetCOMPorts();
            // Ports are numbered from 1, so index 7 sits at position 6 as COM7.
            Assert.Equal(Enumerable.Range(1, 64), ports.Select(p => p.index));
            Assert.Equal("COM7", ports[6].Value);
        }

        [Fact]
        public void InvokeIfRequiredMarshalsOnlyWhenRequired()
        {
            var ran = 0;
            var target = new Target { InvokeRequired = true };
            // With InvokeRequired false the action runs directly, so Invoked stays 1 while ran
            // reaches 2.
            target.InvokeIfRequired(t => ran++);
            Assert.Equal(1, target.Invoked);
            target.InvokeRequired = false;
            target.InvokeIfRequired(t => ran++);
            Assert.Equal(1, target.Invoked);
            Assert.Equal(2, ran);
        }

        [Fact]
        public void ProcessPacketReadsValueTypesInOrderFromTheOffset()
        {
            // Offset 1 skips 0xEE; little-endian 34 12 gives 0x1234, 78 56 34 12 gives 0x12345678,
            // and FE FF as a short gives -2.
            var data = new byte[] { 0xEE, 7, 0xFF, 0x34, 0x12, 0x78, 0x56, 0x34, 0x12, 0xFE, 0xFF }
                .Concat(BitConverter.GetBytes(1.5f)).ToArray();
            var packet = Common.ProcessPacket<Packet>(data, 1);
            Assert.Equal(7, packet.A);
            Assert.Equal(-1, packet.B);
            Assert.Equal(0x1234, packet.C);
            Assert.Equal(0x12345678u, packet.D);
            Assert.Equal(-2, packet.E);
            Assert.Equal(1.5f, packet.F);
            // From offset 8 only 7 of the 15 bytes remain, fewer than the 14 needed.
            Assert.Throws<ArgumentException>(() => Common.ProcessPacket<Packet>(data, 8));
        }

        [Fact]
        public void WriteLogFileRollsOverPast2KB()
        {
            // The log's folder is made with its first line.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Common.LogPath = Path.Combine(folder, "log.txt");
            Common.WriteLogFile("first");
            // Each logged line has a tab before its text.
            Assert.Contains("\tfirst", File.ReadAllText(Path.Combine(folder, "log.txt")));

            // With retention the full log is kept under a new name; the finally block clears this
            // static flag again so other tests run without it.
            Common.LogFileRetain = true;
            try
            {
                // The loop ends when rollover moves log.txt away, after about eleven lines of 200
                // characters.
                while (File.Exists(Common.LogPath))
                {
                    Common.WriteLogFile(new string('x', 200));
                }
            }
            finally
            {
                Common.LogFileRetain = false;
            }
            // Nothing is written after the rollover, so the kept log is the only file.
            var kept = Directory.GetFiles(folder).Single();
            Assert.StartsWith("log2", Path.GetFileName(kept));
            Assert.True(new FileInfo(kept).Length > 2048);
        }

        [Fact]
        public void ClasstoStingListsTheValues()
        {
            var text = Common.ClasstoSting(new Packet { A = 3, Skipped = "s" });
            Assert.StartsWith("Start || Object Type: Packet", text);
            Assert.Contains("Name: A, Value: 3 (System.Byte)", text);
            // String properties are listed as well as value types.
            Assert.Contains("Name: Skipped, Value: s (System.String)", text);
        }

        [Fact]
        public void ConvertToBoolGivesSixteenFlagsBit0First()
        {
            // 0x8005 sets bits 0, 2 and 15.
            var flags = Common.ConvertToBool(0x8005);
            Assert.Equal(16, flags.Length);
            Assert.Equal(new[] { 0, 2, 15 }, Enumerable.Range(0, 16).Where(i => flags[i]));
        }
    }

    /// <summary>
    /// DataHelper over the OrmLite stand-in and a SQLite file, with the example's tables and view.
    /// </summary>
    public class DataHelperTests
    {
        /// <summary>
        /// A row of CustomerOrder whose columns are plain value types, its key set by the caller.
        /// </summary>
        [Alias("CustomerOrder")]
        public class PlainOrder
        {
            /// <summary>
            /// Change does not assign this plain int key, so it stays 0 and the row is stored with
            /// key 0.
            /// </summary>
            [PrimaryKey]
            public int Id { get; set; }
            [References(typeof(Customer))]
            public int CustomerId { get; set; }
            public string Item { get; set; }
            public int Quantity { get; set; }
        }

        private readonly Customer m_Ann = new Customer { Name = "Ann", City = "Oslo" };
        /// <summary>
        /// The apostrophe tests the quoting of values in SelectByView.
        /// </summary>
        private readonly Customer m_Bob = new Customer { Name = "O'Brien", City = "Bergen" };
        private CustomerOrder m_Order;

        public DataHelperTests()
        {
            // Each test gets its own new database file, so keys start again at 1.
            DataHelper.InitDataHelper(Program.CreateDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")));
            var ann = m_Ann;
            var bob = m_Bob;
            // The tests read the new Id through m_Ann, so Change must set the key on the object it
            // is given.
            DataHelper.Change(ref ann);
            DataHelper.Change(ref bob);
            m_Order = new CustomerOrder { CustomerId = ann.Id, Item = "Relay", Quantity = 2 };
            DataHelper.Change(ref m_Order);
        }

        [Fact]
        public void ChangeInsertsWithTheNewKeyAndUpdatesInPlace()
        {
            Assert.Equal(new int?[] { 1, 2 }, new[] { m_Ann.Id, m_Bob.Id });
            Assert.Equal(1, m_Order.Id);

            m_Order.Quantity = 5;
            DataHelper.Change(ref m_Order);
            Assert.Equal(1, m_Order.Id);
            Assert.Equal(5, DataHelper.GetByPK<CustomerOrder>(1).Quantity);
            // The update changed the row in place, so there is still only one order.
            Assert.Single(DataHelper.Select(new CustomerOrder()));

            var plain = new PlainOrder { CustomerId = 2, Item = "Lamp", Quantity = 1 };
            DataHelper.Change(ref plain);
            Assert.Equal(0, plain.Id);
            Assert.Equal("Lamp", DataHelper.GetByPK<PlainOrder>(0).Item);
        }

        [Fact]
        public void SelectsByPredicateAndByExample()
        {
            Assert.Equal("O'Brien", DataHelper.Select<Customer>(c => c.City == "Bergen").Single().Name);
            Assert.Equal("Ann", DataHelper.Select(new Customer { City = "Oslo" }).Single().Name);
            Assert.Equal(2, DataHelper.Select(new Customer()).Count);
            // The fields of an example must all match, and no customer has both.
            Assert.Empty(DataHelper.Select(new Customer { City = "Oslo", Name = "O'Brien" }));
        }

        [Fact]
        public void FollowsKeysToRowParentAndChildren()
        {
            Assert.Equal("O'Brien", DataHelper.GetByPK<Customer>(2).Name);
            Assert.Null(DataHelper.GetByPK<Customer>(9));
            Assert.Equal("Ann", DataHelper.GetParent<Customer, CustomerOrder>(m_Order).Name);
            Assert.Equal("Relay", DataHelper.GetChild<CustomerOrder, Customer>(m_Ann).Single().Item);
            Assert.Empty(DataHelper.GetChild<CustomerOrder, Customer>(m_Bob));
            // PlainOrder's References attribute is enough for GetChild to find the order.
            Assert.Equal("Relay", DataHelper.GetChild<PlainOrder, Customer>(m_Ann).Single().Item);
        }

        [Fact]
        public void SelectByViewQuotesTheValues()
        {
            var order = new CustomerOrder { CustomerId = m_Bob.Id, Item = "Lamp", Quantity = 1 };
            DataHelper.Change(ref order);
            var line = DataHelper.SelectByView(new OrderLine { CustomerName = "O'Brien" }).Single();
            Assert.Equal("Lamp", line.Item);
            // An empty example returns every view row, one for each order.
            Assert.Equal(2, DataHelper.SelectByView(new OrderLine()).Count);
        }

        [Fact]
        public void DeleteRemovesTheRow()
        {
            Assert.True(DataHelper.Delete(m_Order));
            Assert.Null(DataHelper.GetByPK<CustomerOrder>(m_Order.Id));
            // Deleting the order leaves both customers in place.
            Assert.Equal(2, DataHelper.Select(new Customer()).Count);
        }
    }
}
