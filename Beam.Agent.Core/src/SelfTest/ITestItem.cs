using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Agent.Core.SelfTest
{
    public interface ITestItem : INotifyPropertyChanged
    {
        int CancelInterval { get; }

        string Caption { get; }

        string Anchor { get; set; }

        bool IsCompleted { get; }

        bool PartlyPassed { get; }

        bool Passed { get; }

        bool IsRunning { get; }

        DateTime StartedAt { get; }

        void ClearResources();

        void Reset();

        Task Run(CancellationToken token, string phoneNumber, string messageBody);

        void SetCompleted(bool result, bool isPartlyPassed = false);

        void SetFailed();

        List<KeyValuePair<string, string>> GetSerializedResult();
    }
}
