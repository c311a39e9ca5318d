// Stand-in for the maker's licensing library Calvimex.FrameWork.Licensing, which can't be had.
// Its licence server always refuses: a module is NotChecked until Check() runs and NotValid after
// it, and Activate() and Deactivate() throw. No key, file, date or setting makes a module valid.
using System;

namespace Calvimex.FrameWork.Licensing
{
    public enum LicenseState
    {
        Activated,
        NotChecked,
        NotValid,
        Trial,
        TrialExpired
    }

    public interface ILicenseModule
    {
        string Name { get; }
        LicenseState State { get; }
        int TrialRestDays { get; }
    }

    public interface ILicenseValidator
    {
        void Check();
        ILicenseModule GetModule(string name);
        void Activate();
        void Deactivate();
    }

    public class SquiddsLicenseValidator : ILicenseValidator
    {
        private bool _checked;

        public SquiddsLicenseValidator(string licFilePath, string licFileSuffix)
        {
        }

        public void Check()
        {
            _checked = true;
        }

        public ILicenseModule GetModule(string name)
        {
            return new LicenseModule(name, _checked ? LicenseState.NotValid : LicenseState.NotChecked);
        }

        public void Activate()
        {
            throw new InvalidOperationException("The licence server refused the activation.");
        }

        public void Deactivate()
        {
            throw new InvalidOperationException("The licence server refused the deactivation.");
        }

        private class LicenseModule : ILicenseModule
        {
            public LicenseModule(string name, LicenseState state)
            {
                Name = name;
                State = state;
            }

            public string Name { get; }
            public LicenseState State { get; }
            public int TrialRestDays => 0;
        }
    }
}
