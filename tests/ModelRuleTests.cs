/*
 * Checks the JSON rules and helper methods of the file manager and OAuth model types without any
 * server. Json serializes a model with Newtonsoft.Json, ignoring nulls, and parses the result into
 * a JObject. That lets the tests see which empty, zero or unset members the models leave out by
 * their own rules. The ServiceToServiceElement tests always call OnCreate first, because the Any
 * flags, the permission checks and ValidTo are set there.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using syrotor.api.filemanager.defination;
using syrotor.api.poauth.defination;
using syrotor.api.poauth.defination.administration;
using Xunit;

namespace Tests
{
    public class ModelRuleTests
    {
        /// <summary>
        /// NullValueHandling.Ignore drops only null members. Any other member missing from the
        /// output must therefore be left out by the model type itself.
        /// </summary>
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        static JObject Json(object o) => JObject.Parse(JsonConvert.SerializeObject(o, Settings));

        [Fact]
        public void FileManagerModelsLeaveOutEmptyAndUnsetMembers()
        {
            // Empty lists and a state of 0 are all omitted. With state 1 the state is written, but
            // a nested State whose state is 0 still leaves that member out.
            var push = Json(new PushResponse { states = new List<State>(), files = new List<File>(), state = 0 });
            Assert.False(push.ContainsKey("states"));
            Assert.False(push.ContainsKey("files"));
            Assert.False(push.ContainsKey("state"));
            push = Json(new PushResponse { states = new List<State> { new State { name = "a", state = 0 } }, state = 1 });
            Assert.Equal(1, (int)push["state"]);
            Assert.False(((JObject)push["states"][0]).ContainsKey("state"));

            // A Config whose collections are all empty serializes to an empty object. A filled
            // dictionary is written under its own keys.
            var config = Json(new Config { availablehandler = new Dictionary<string, string>(), availablevehicle = new List<ConfigVehicle>(), features = new List<string>() });
            Assert.Empty(config);
            config = Json(new Config { availablehandler = new Dictionary<string, string> { { "h1", "Handler" } } });
            Assert.Equal("Handler", (string)config["availablehandler"]["h1"]);

            // A zero-length data array and an unset created date are both omitted. One byte of
            // data and a set date make both members appear.
            var file = Json(new File { name = "x", data = new byte[0] });
            Assert.False(file.ContainsKey("data"));
            Assert.False(file.ContainsKey("created"));
            file = Json(new File { name = "x", data = new byte[] { 1 }, created = new DateTime(2020, 1, 2) });
            Assert.True(file.ContainsKey("data") && file.ContainsKey("created"));
        }

        [Fact]
        public void FileSha1IsLowerHexOfDataOrEmpty()
        {
            // Null data and empty data both give "". Otherwise the result is the SHA-1 digest as
            // 40 lowercase hex characters, checked against the well-known digest of "abc".
            Assert.Equal("", new File().GetSHA1BytesHash());
            Assert.Equal("", new File { data = new byte[0] }.GetSHA1BytesHash());
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", new File { data = System.Text.Encoding.ASCII.GetBytes("abc") }.GetSHA1BytesHash());
        }

        [Fact]
        public void AdminUserDataWritesIntFlagsOnlyWhenExactlyOne()
        {
            // An int flag is written only when it is exactly 1: isadmin and haveanyrights appear,
            // while the values 2, -1 and 0 do not. partnerid is written although it is unset. An
            // empty clientid list and unset features are left out, and a filled rights list is
            // kept.
            var o = Json(new AdminUserDataResponse { isadmin = 1, isserveradmin = 2, issuperuser = -1, ispartner = 0, haveanyrights = 1, clientid = new List<uint>(), rights = new List<string> { "a" } });
            Assert.Equal(1, (int)o["isadmin"]);
            Assert.False(o.ContainsKey("isserveradmin"));
            Assert.False(o.ContainsKey("issuperuser"));
            Assert.False(o.ContainsKey("ispartner"));
            Assert.True(o.ContainsKey("partnerid"));
            Assert.Equal(1, (int)o["haveanyrights"]);
            Assert.False(o.ContainsKey("clientid"));
            Assert.True(o.ContainsKey("rights"));
            Assert.False(o.ContainsKey("features"));
        }

        [Fact]
        public void ServiceToServiceCheckPermission()
        {
            var e = new ServiceToServiceElement();
            // An exact right matches only itself. A right ending in ".*" matches any deeper name
            // under its prefix, so "admin.users.*" accepts "admin.users.delete" and
            // "admin.users.x.y" but not "admin.roles".
            e.OnCreate(new List<string> { "files.read", "admin.users.*" });
            Assert.False(e.AnyRights);
            Assert.True(e.CheckPermission("files.read"));
            Assert.False(e.CheckPermission("files.write"));
            Assert.True(e.CheckPermission("admin.users.delete"));
            Assert.True(e.CheckPermission("admin.users.x.y"));
            Assert.False(e.CheckPermission("admin.roles"));

            // A lone "*" sets AnyRights and accepts any name. OnCreate(null) on the same instance
            // clears both the flag and the earlier rights.
            e.OnCreate(new List<string> { "*" });
            Assert.True(e.AnyRights);
            Assert.True(e.CheckPermission("anything.at.all"));

            e.OnCreate(null);
            Assert.False(e.AnyRights);
            Assert.False(e.CheckPermission("files.read"));
        }

        [Fact]
        public void ServiceToServiceOnCreateAnyFlagsOnlyForSingleZero()
        {
            // Each Any flag is set only when its list holds exactly one zero entry: client id 0,
            // service uidnumber 0 or ip "0". A zero next to other entries, or a single non-zero
            // entry, leaves the flag false.
            var e = new ServiceToServiceElement { clientid = new List<uint> { 0 }, service = new List<ServiceData> { new ServiceData { uidnumber = 0 } }, ip = new List<string> { "0" } };
            e.OnCreate(null);
            Assert.True(e.AnyConsumers && e.AnyServices && e.AnyIPs);

            e = new ServiceToServiceElement { clientid = new List<uint> { 0, 5 }, service = new List<ServiceData> { new ServiceData { uidnumber = 0 }, new ServiceData { uidnumber = 3 } }, ip = new List<string> { "0", "10.0.0.1" } };
            e.OnCreate(null);
            Assert.False(e.AnyConsumers || e.AnyServices || e.AnyIPs);

            e = new ServiceToServiceElement { clientid = new List<uint> { 5 }, service = new List<ServiceData> { new ServiceData { uidnumber = 3 } }, ip = new List<string> { "1" } };
            e.OnCreate(null);
            Assert.False(e.AnyConsumers || e.AnyServices || e.AnyIPs);
        }

        [Fact]
        public void ServiceToServiceCheckTimesTellsExpiry()
        {
            var e = new ServiceToServiceElement();
            // Without an access token, OnCreate still sets ValidTo 100 to 121 seconds ahead, and
            // CheckTimes gives false. An expires_in of -5 gives true and 3600 gives false.
            e.OnCreate(null);
            Assert.False(e.CheckTimes());
            Assert.InRange(e.ValidTo, DateTime.UtcNow.AddSeconds(100), DateTime.UtcNow.AddSeconds(121));

            e = new ServiceToServiceElement { access_token = new Token { expires_in = -5 } };
            e.OnCreate(null);
            Assert.True(e.CheckTimes());

            e = new ServiceToServiceElement { access_token = new Token { expires_in = 3600 } };
            e.OnCreate(null);
            Assert.False(e.CheckTimes());
        }

        [Fact]
        public void RoleYesNoDataSetAlwaysHasBothKeys()
        {
            var yes = new List<string> { "a" };
            // GenerateYesNoDataSet stores the permission_yes list itself, not a copy, under "y",
            // and an empty list under "n" when none was set.
            var set = new role { permission_yes = yes }.GenerateYesNoDataSet();
            Assert.Same(yes, set["y"]);
            Assert.Empty(set["n"]);
            // An empty permissions list is left out of the JSON.
            Assert.False(Json(new role { permissions = new List<roleright>() }).ContainsKey("permissions"));
        }
    }
}
