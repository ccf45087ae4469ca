// Stand-in program for the Stripe billing service: serves StripeBillingService at the StripeApiBase of the program's config (src/App.config), declining every card, until stopped.
using System;
using System.Configuration;
using System.Threading;
using StripeStandIn;

namespace StripeBilling
{
    static class Program
    {
        static void Main()
        {
            string address = ConfigurationManager.AppSettings["StripeApiBase"];
            new StripeBillingService(address).Start();
            Console.WriteLine(address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
