/*
 * Keeps verification codes in a process-wide, case-insensitive concurrent dictionary, each entry
 * stamped with Environment.TickCount and a lifetime in seconds. Query returns a live code or drops
 * an expired one, and AddOrUpdate replaces the entry. Both, like TryRemove, call FireClearTimer,
 * which arms a one-shot timer that sweeps out expired entries 5 seconds later. The sweep re-arms
 * itself while no AddOrUpdate is running and disposes the timer once the dictionary is empty. The
 * shared flags are fClearTimerStart, which guards timer start, and fUpdating, which counts
 * AddOrUpdate calls in progress.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

using Belnevan.CommonService;

namespace SendMobileMessage
{
    /// <summary>
    /// 供手机验证码验证使用，该类为线程安全
    /// </summary>
    public static class CheckCodeUtil
    {
        /// <summary>
        /// 生成主键
        /// </summary>
        /// <param name="tnId">运营商id</param>
        /// <param name="user">手机号码</param>
        /// <param name="channel">渠道</param>
        /// <returns></returns>
        public static string GenKey(string tnId, string user, string channel = "0")
        {
            // The user comes first even though tnId is the first parameter: user "u1" and tnId
            // "t1" give "u1@t1@0".
            return string.Format("{0}@{1}@{2}",user, tnId,channel );
        }

        /// <summary>
        /// 查询验证码是否存在，并判断是否超时
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Query(string key)
        {
            CheckCodeAssistant ass;
            if (CheckCodes.TryGetValue(key, out ass))
            {
                int current =  Environment.TickCount;
                // CreateAt is in milliseconds and ValidStep in seconds; with CreateAt 10000 and
                // ValidStep 60 the code is returned while the tick count is below 70000.
                if (ass.CreateAt+ (ass.ValidStep * 1000) > current)
                {
                   FireClearTimer();
                    return ass.CheckCode;
                }
                else
                {
                    // An expired entry is dropped as soon as it is read, so the caller gets an
                    // empty string.
                    CheckCodes.TryRemove(key, out ass);
                }
            }
            // An empty string means the key is unknown or its code has expired.
            return string.Empty;
        }

        /// <summary>
        /// 从队列中移除一个验证码
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool TryRemove(string key)
        {
            FireClearTimer();
            CheckCodeAssistant ass;
            return CheckCodes.TryRemove(key, out ass);
        }

        /// <summary>
        /// 新增或更新验证码
        /// </summary>
        /// <param name="key">主键</param>
        /// <param name="account">账户</param>
        /// <param name="checkCode">指定的验证码</param>
        /// <param name="validStep">验证码有效的时长(单位:秒)</param>
        public static void AddOrUpdate(string key, string account, string checkCode, int validStep = 60)
        {
            // While this counter is nonzero, the sweep callback does not reschedule itself.
            Interlocked.Increment(ref fUpdating);
            var ass = new CheckCodeAssistant()
            {
                Key = key,
                Account = account,
                CheckCode = checkCode,
                CreateAt = Environment.TickCount,
                ValidStep = validStep
            };
            // The same new instance is used whether the key is new or existing, so an update also
            // restarts the code's lifetime.
            CheckCodes.AddOrUpdate(key, ass, (tmpKey, oldAss) => ass);
            Interlocked.Decrement(ref fUpdating);
            FireClearTimer();
        }

        /// <summary>
        /// 挂起清时器
        /// </summary>
        private static void FireClearTimer()
        {
            // Only the caller that flips the flag from 0 to 1 starts the timer; later calls do
            // nothing until StopClearTimer or the sweep callback resets it.
            if (Interlocked.CompareExchange(ref fClearTimerStart, 1, 0) == 0)
            {
                //开始清理程序
                StartClearTimer();
            }
        }

        /// <summary>
        /// 启动计时器
        /// </summary>
        private static void StartClearTimer()
        {
            if (fClearTimer == null)
            {
                // Change replaces the due time given at construction, so the next run is set for 5
                // seconds; the Infinite period makes every run one-shot.
                fClearTimer = new Timer(ClearCheckCodeCallback, null, 0, Timeout.Infinite);
                fClearTimer.Change(5 * 1000, Timeout.Infinite);
            }
            else
            {
                fClearTimer.Change(5 * 1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// 停止清理计时器
        /// </summary>
        private static void StopClearTimer()
        {
            if (fClearTimer != null)
            {
                // Setting the field to null makes the next StartClearTimer build a new timer.
                fClearTimer.Dispose();
                fClearTimer = null;
            }
            fClearTimerStart = 0;
        }

        static Timer fClearTimer;
        private static void ClearCheckCodeCallback(object state)
        {
            // The sweep is rescheduled for another 5 seconds only when no AddOrUpdate is in
            // progress; otherwise the start flag is cleared so that the next FireClearTimer re-arms
            // it.
            if (fUpdating == 0)//防止在清理过程中缓存被更新
            {
                StartClearTimer();
            }
            else
            {
                fClearTimerStart = 0;
            }
            int current = Environment.TickCount;
            // ToArray takes a snapshot of the expired keys before any are removed; an entry
            // exactly at its expiry tick is kept.
            string[] keys = CheckCodes.Where(kv => kv.Value.CreateAt + (kv.Value.ValidStep * 1000) < current).Select(kv => kv.Key).ToArray();
            CheckCodeAssistant ass;
            foreach (var key in keys)
            {
                CheckCodes.TryRemove(key, out ass);
            }
            // With nothing left to sweep, the timer is disposed and the start flag is cleared
            // until the next FireClearTimer.
            if (CheckCodes.Count <= 0)
            {
                StopClearTimer();
            }
        }

        /// <summary>
        /// Keys that differ only in letter case refer to the same entry.
        /// </summary>
        private static ConcurrentDictionary<string, CheckCodeAssistant>
            CheckCodes = new ConcurrentDictionary<string, CheckCodeAssistant>(StringComparer.OrdinalIgnoreCase);//验证码

        /// <summary>
        /// Holds one cached code: CreateAt is the tick count in milliseconds when it was stored,
        /// and ValidStep is its lifetime in seconds.
        /// </summary>
        private class CheckCodeAssistant
        {

            public string Key
            {
                get;
                set;
            }

            public string Account
            {
                get;
                set;
            }

            public string CheckCode
            {
                get;
                set;
            }

            public int CreateAt
            {
                get;
                set;
            }

            public int ValidStep
            {
                get;
                set;
            }
        }

        private static int fClearTimerStart = 0;
        private static int fUpdating = 0;
    }
}
