/*
 * Checks the result of StripeWrapper.Initialize against a billing service started at the address
 * in app settings. AnswerPaid decides whether the service answers paid or declined. Disposal stops
 * the service after each case.
 */
using System;
using System.Configuration;
using Ixviro.Models;
using Ixviro.Wrappers;
using StripeStandIn;
using Xunit;

namespace Ixviro.Tests
{
    public class PaymentTests
    {
        [Theory]
        [InlineData(false, false, "Your card was declined.")]
        [InlineData(true, true, "Your subscription is active")]
        public void SignupSubscribesOnlyWhenBillingAnswersPaid(bool paid, bool expected, string message)
        {
            using (var billing = new StripeBillingService(ConfigurationManager.AppSettings["StripeApiBase"]) { AnswerPaid = paid })
            {
                // The service is started before Initialize sends the signup request.
                billing.Start();
                var request = new StripeSignupRequest { CustomerName = "Ann Lee", CustomerEmail = "ann@example.com", CardNumber = "4000000000000002", CardExpMonth = "12", CardExpYear = "2030", CardCvc = "123" };

                // Initialize returns a tuple of a success flag and the message. A declined card
                // gives false, a paid answer gives true.
                Assert.Equal(Tuple.Create(expected, message), StripeWrapper.Initialize(request));
            }
        }
    }
}
