/*
 * Tests three parts of BRIVOBEXCoreCLR: the encryption round trip and how it fails, the static
 * log's size cap and verbosity filter, and how ThreadJob cancels a job. The log test reopens the
 * shared test log afterwards because Log keeps its file in static state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using BRIVOBEXCoreCLR;
using Xunit;

namespace MemPro.Tests
{
    public class BRIVOBEXTests
    {
        [Fact]
        public void EncryptRoundTripsAndNeedsThePassword()
        {
            // The cipher text must be all lower case, decrypt back to the input, and fail with a
            // wrong password or text that is not in its format.
            string cipher = BRIVOBEXEncrypt.Encrypt("a@b.c|12345|fp:", "pwd");
            Assert.Equal(cipher.ToLower(), cipher);
            Assert.Equal("a@b.c|12345|fp:", BRIVOBEXEncrypt.Decrypt(cipher, "pwd"));
            Assert.ThrowsAny<CryptographicException>(() => BRIVOBEXEncrypt.Decrypt(cipher, "other"));
            Assert.ThrowsAny<FormatException>(() => BRIVOBEXEncrypt.Decrypt("xyz", "pwd"));
        }

        [Fact]
        public void LogStaysUnderItsSizeCap()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            try
            {
                // The cap is 1000 bytes, but 100 lines of about 30 bytes each come to nearly 3000,
                // so the log must drop older text and still keep the newest line.
                Log.OpenFile(path, 1000);
                for (int i = 0; i < 100; i++)
                {
                    Log.WriteLine("line " + i + " of the log size test");
                }
                // The test expects a message at LogVerbosity.All to be left out at the verbosity
                // the log opens with.
                Log.WriteLine("verbose only", LogVerbosity.All);
                string text = File.ReadAllText(path);
                Assert.True(new FileInfo(path).Length <= 1000);
                Assert.Contains("line 99 of", text);
                Assert.DoesNotContain("verbose only", text);
            }
            finally
            {
                // Reopens a general test log, so later writes to the static Log don't go to the
                // file deleted next.
                Log.OpenFile(Path.Combine(Path.GetTempPath(), "MemPro.Tests.log"), 1 << 20);
                File.Delete(path);
            }
        }

        [Fact]
        public void ThreadJobAbortTellsTheJob()
        {
            bool cancelled = false;
            var gate = new System.Threading.ManualResetEvent(false);
            var blocked = new ThreadJob((arg, context) =>
            {
                context.JobCancelled += () => cancelled = true;
                // The gate shows the JobCancelled handler is subscribed before Abort is called, so
                // the cancellation cannot be missed.
                gate.Set();
                System.Threading.Thread.Sleep(60000);
                return null;
            });
            blocked.Run();
            gate.WaitOne(5000);
            blocked.Abort();
            // The job sleeps for 60 s, so Finished turning true within 5 s means Abort ended the
            // job rather than waiting for it.
            System.Threading.SpinWait.SpinUntil(() => blocked.Finished, 5000);
            Assert.True(cancelled);
            Assert.True(blocked.Finished);
        }
    }
}
