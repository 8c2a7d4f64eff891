/*
 * Enumerates two account choices, CallingAccount and TargetAccount, valued 0 and 1.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum ChargedThottlingBudget
    {
        CallingAccount,
        TargetAccount
    }
}
