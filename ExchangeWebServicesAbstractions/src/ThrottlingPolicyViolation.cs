using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Describes the throttling policy a request violated, as the server reports it in the error
    /// details of its response: "Policy" names the parameter, "PolicyLimit" gives its limit and
    /// "ChargedBudget" the account whose budget was charged.
    /// </summary>
    public class ThrottlingPolicyViolation
    {
        private const string PolicyKey = "Policy";
        private const string PolicyLimitKey = "PolicyLimit";
        private const string ChargedBudgetKey = "ChargedBudget";

        public ThrottlingPolicyViolation(ThrottlingPolicyParameter violatedParameter, ChargedThottlingBudget chargedBudget)
        {
            ViolatedParameter = violatedParameter;
            ChargedBudget = chargedBudget;
        }

        /// <summary>
        /// Gets the policy parameter whose limit was exceeded.
        /// </summary>
        public ThrottlingPolicyParameter ViolatedParameter { get; }

        /// <summary>
        /// Gets the account whose budget was charged; the calling account unless the server says otherwise.
        /// </summary>
        public ChargedThottlingBudget ChargedBudget { get; }

        /// <summary>
        /// Reads the violated policy from an exception; returns false when the exception reports
        /// no policy with a numeric limit. A policy name this enum does not know reads as Unknown.
        /// </summary>
        /// <param name="exception">The exception thrown for the request.</param>
        /// <param name="violation">The violated policy.</param>
        public static bool TryParseException(ServiceResponseException exception, out ThrottlingPolicyViolation violation)
        {
            violation = null;
            var details = exception?.Response?.ErrorDetails;
            string policy, policyLimit, chargedBudget;
            int limit;

            if (details == null ||
                !details.TryGetValue(PolicyKey, out policy) ||
                !details.TryGetValue(PolicyLimitKey, out policyLimit) ||
                !int.TryParse(policyLimit, out limit))
            {
                return false;
            }

            ThrottlingPolicyParameterName name;
            if (!System.Enum.TryParse(policy, true, out name)) name = ThrottlingPolicyParameterName.Unknown;

            ChargedThottlingBudget budget;
            if (!details.TryGetValue(ChargedBudgetKey, out chargedBudget) || !System.Enum.TryParse(chargedBudget, true, out budget))
                budget = ChargedThottlingBudget.CallingAccount;

            violation = new ThrottlingPolicyViolation(new ThrottlingPolicyParameter(name, limit), budget);
            return true;
        }
    }

    /// <summary>
    /// A throttling policy parameter and its limit.
    /// </summary>
    public class ThrottlingPolicyParameter
    {
        public ThrottlingPolicyParameter(ThrottlingPolicyParameterName name, int limit)
        {
            Name = name;
            Limit = limit;
        }

        public ThrottlingPolicyParameterName Name { get; }

        public int Limit { get; }
    }
}
