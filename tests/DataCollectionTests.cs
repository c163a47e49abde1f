using System;
using System.Linq;
using System.Threading;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.DataCollection;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.DataCenter;
using Torrozo.Triton160.RT.Module;
using Xunit;

namespace Triton160.Tests
{
    public partial class DatabaseTests
    {
        [Fact]
        public void DeviceValuesAreSampledIntoTheDayTableAndReadBackByTheDataLog()
        {
            string device = "System.IoTest" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".";
            string[] keys = { device + "On", device + "Flow", device + "Text" };
            DATA.Subscribe(keys[0], () => true);
            DATA.Subscribe(keys[1], () => 2.5f);
            DATA.Subscribe(keys[2], () => "x");
            string guid = Guid.NewGuid().ToString();
            Singleton<DatabaseManager>.Instance.ExecuteNonQuery("INSERT INTO \"RecipeRunHistory\" (\"RecipeRunGuid\", \"ProcessBeginTime\") VALUES (@p0, @p1)", guid, DateTime.Now);

            var collector = Singleton<DataCollectionManager>.Instance;
            collector.Initialize(new RtDataCollectionCallback());
            try
            {
                for (int i = 0; i < 50 && !Singleton<DataLogManager>.Instance.GetHistoryData(keys, guid).Any(); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                collector.Terminate();
            }

            // A bool is 1, a text is no number (0).
            var row = Singleton<DataLogManager>.Instance.GetHistoryData(keys, guid).Take(3);
            Assert.Equal(new[] { keys[0] + "=1", keys[1] + "=2.5", keys[2] + "=0" }, row.Select(x => x.dbName + "=" + x.value));
        }
    }
}
