/*
 * Serves account calls locally: sign-in finishes at once without sending any request, and a
 * captcha is a random four-digit string.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;

using NET6.UI.Models;

namespace NET6.UI.Services
{
    public class AccountService : IAccountService
    {
        public Task LoginAsync(LoginParamsType model)
        {
            return Task.CompletedTask;
        }

        private readonly Random _random = new();

        public Task<string> GetCaptchaAsync(string mobile)
        {
            // Next(0, 9999) returns 0 to 9998, and PadLeft pads it to four digits, so 42 becomes
            // "0042".
            return Task.FromResult(_random.Next(0, 9999).ToString().PadLeft(4, '0'));
        }
    }
}
