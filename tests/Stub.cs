/*
 * Starts the gateway once per test process on the first Start call and filters its shared received
 * queue by phone, so tests need distinct numbers.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using SmsGateway;

namespace SmsServices.Tests
{
    /// <summary>
    /// 测试共用的网关替身：第一次使用时在本进程内启动
    /// </summary>
    internal static class Stub
    {
        private static readonly Lazy<WebApplication> App = new Lazy<WebApplication>(() => Gateway.Start());

        public static void Start()
        {
            _ = App.Value;
        }

        public static Delivery[] ReceivedBy(string phone)
        {
            return Gateway.Received.Where(delivery => delivery.Phone == phone).ToArray();
        }
    }
}
