// Stand-in for the missing product library Prirenor.WarmUp.Loaders: the warm-up loaders run at start
// (MAIN: settings, seed data and the database; RULE: the entities' rule actions). Each step's state
// (Ready, Working, Done, Failed) is kept for the Status query; a failing step does not stop the others.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Prirenor.WarmUp.Status;

namespace Prirenor.WarmUp.Loaders
{
    public enum LoaderType
    {
        MAIN,
        RULE
    }

    public partial interface ILoader
    {
        LoaderType Type { get; }

        /// <summary>Runs the loader's steps in the background; the task ends when all have run.</summary>
        Task LoadAsync(HttpServerUtility server);

        /// <summary>The state of each step, one dictionary per group of steps.</summary>
        List<Dictionary<string, string>> Status();
    }

    /// <summary>A loader running named steps, group by group.</summary>
    public partial class Loader : ILoader
    {
        private readonly object _lock = new object();
        private readonly List<List<KeyValuePair<string, Action<HttpServerUtility>>>> _groups;
        private readonly Dictionary<string, LoaderStatus> _states = new Dictionary<string, LoaderStatus>();
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private Task _running;

        public Loader(LoaderType type, List<List<KeyValuePair<string, Action<HttpServerUtility>>>> groups)
        {
            Type = type;
            _groups = groups;
            foreach (var step in groups.SelectMany(g => g))
            {
                _states[step.Key] = LoaderStatus.Ready;
            }
        }

        public LoaderType Type { get; }

        /// <summary>The message of each failed step.</summary>
        public Dictionary<string, string> Errors
        {
            get { lock (_lock) { return new Dictionary<string, string>(_errors); } }
        }

        public Task LoadAsync(HttpServerUtility server)
        {
            lock (_lock)
            {
                if (_running == null || _running.IsCompleted)
                {
                    _running = Task.Run(() => Run(server));
                }
                return _running;
            }
        }

        private void Run(HttpServerUtility server)
        {
            foreach (var step in _groups.SelectMany(g => g))
            {
                Set(step.Key, LoaderStatus.Working, null);
                try
                {
                    step.Value(server);
                    Set(step.Key, LoaderStatus.Done, null);
                }
                catch (Exception e)
                {
                    Set(step.Key, LoaderStatus.Failed, e.Message);
                }
            }
        }

        private void Set(string step, LoaderStatus status, string error)
        {
            lock (_lock)
            {
                _states[step] = status;
                if (error != null)
                {
                    _errors[step] = error;
                }
                else
                {
                    _errors.Remove(step);
                }
            }
        }

        public List<Dictionary<string, string>> Status()
        {
            lock (_lock)
            {
                return _groups.Select(g => g.ToDictionary(s => s.Key, s => _states[s.Key].ToString())).ToList();
            }
        }
    }
}
