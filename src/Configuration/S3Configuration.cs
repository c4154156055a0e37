using System;

namespace Rensanix.GameLauncher.Configuration
{
    public class S3Configuration
    {
        public TimeSpan HttpTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public int ProgressReportingIntervalMs { get; set; } = 100;

        // Errors other than a lost connection are retried a few times
        public int MaxRetryAttempts { get; set; } = 3;

        // A lost connection is retried until it returns
        public int MaxNetworkRetryAttempts { get; set; } = int.MaxValue;
        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(2);
        public TimeSpan MaxRetryDelay { get; set; } = TimeSpan.FromSeconds(30);
    }
}
