// Stand-in for the Stripe billing service (the API that Stripe.net calls): an HTTP listener on a loopback address that declines every card unless a test sets AnswerPaid.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StripeStandIn
{
    public class StripeBillingService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public StripeBillingService(string baseUrl)
        {
            listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
        }

        public bool AnswerPaid { get; set; }

        public void Start()
        {
            listener.Start();
            _ = ServeAsync();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string body;
                if (AnswerPaid)
                {
                    string kind = Path.GetFileName(context.Request.Url.AbsolutePath).TrimEnd('s');
                    body = "{\"id\":\"" + kind + "_standin\",\"object\":\"" + kind + "\",\"status\":\"active\"}";
                }
                else
                {
                    context.Response.StatusCode = 402;
                    body = "{\"error\":{\"type\":\"card_error\",\"code\":\"card_declined\",\"decline_code\":\"generic_decline\",\"message\":\"Your card was declined.\"}}";
                }
                byte[] data = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
