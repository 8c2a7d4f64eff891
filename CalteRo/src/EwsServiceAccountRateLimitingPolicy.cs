/*
 * Holds two concurrency limits, one per service account and one per target account, that can be
 * locked with Freeze. Once frozen, any further property assignment is ignored.
 */
namespace CalteRo
{
    public class EwsServiceAccountRateLimitingPolicy
    {
        /// <summary>
        /// The initializer runs before Freeze, so the shared default keeps 20 and 2, and later
        /// assignments to it have no effect.
        /// </summary>
        public static EwsServiceAccountRateLimitingPolicy Default = new EwsServiceAccountRateLimitingPolicy
        {
            MaxServiceAccountConcurrency = 20,
            MaxTargetAccountConcurrency = 2
        }.Freeze();

        private int _maxServiceAccountConcurrency;
        private int _maxTargetAccountConcurrency;

        private bool _isFrozen = false;

        public int MaxServiceAccountConcurrency
        {
            get => _maxServiceAccountConcurrency;
            set
            {
                // A set on a frozen instance is dropped silently, with no exception.
                if (!_isFrozen)
                {
                    _maxServiceAccountConcurrency = value;                    
                }
            }
        }

        public int MaxTargetAccountConcurrency
        {
            get => _maxTargetAccountConcurrency;
            set
            {
                if (!_isFrozen)
                {
                    _maxTargetAccountConcurrency = value;                    
                }
            }
        }

        /// <summary>
        /// Freezing is one-way: nothing in the class clears the flag again. It returns the same
        /// instance so it can end an object initializer.
        /// </summary>
        public EwsServiceAccountRateLimitingPolicy Freeze()
        {
            _isFrozen = true;
            return this;
        }
    }
}
