/*
 * Web API test endpoints: GETs return local time as text or a default TestC; POSTs build a TestC
 * from a JSON body read dynamically.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Http;

namespace GingerExService.Controller
{
    public class TestController : ApiController
    {
        [HttpGet]
        public string TestFun()
        {
            return System.DateTime.Now.ToString();

        }

        [HttpGet]
        public TestC TestCls()
        {
            return new TestC();

        }

        [HttpPost]
        public TestC TestPFun(JObject a)
        {
            dynamic m = a;

            return new TestC() { A = (int)m.a, B = (string)m.b };

        }

        [HttpPost]
        public TestC TestPFun1(JObject a)
        {
            dynamic m = a;

            // The JSON text of field c is parsed as a TestC, and b is added to its A: c
            // {A:2,B:"x"} with b 3 gives A 5.
            TestC t = JsonConvert.DeserializeObject<TestC>(m.c.ToString());

            return new TestC() { A = t.A + (int)m.b, B = t.B };

        }


        public class TestC
        {
            public int A;
            public string B;
        }
    }
}
