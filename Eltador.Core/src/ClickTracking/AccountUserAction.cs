/*
 * Serializable user action for account activity, tagged with the Account action type and carrying
 * the kind of account action together with the account id string.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class AccountUserAction : UserAction
    {
        public override UserActionType ActionType => UserActionType.Account;

        [DataMember]
        public AccountActionType AccountActionType { get; private set; }

        [DataMember]
        public string AccountId { get; private set; }

        public AccountUserAction(AccountActionType accountActionType, string accountId)
        {
            AccountActionType = accountActionType;
            AccountId = accountId;
        }
    }
}
