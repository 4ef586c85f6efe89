/*
 * Typed rule collection whose indexer casts items to ModerationRule. The factory methods create
 * detached email and local rules, and callers must add them to the collection themselves.
 */
namespace LANNEVEL.BrariZo.Moderation
{
    public class ModerationRuleCollection :
        LANNEVEL.Common.Collections.RemoteCollection<ModerationRule>
    {
        public ModerationRuleCollection()
        {
        }

        public new ModerationRule this[int index]
        {
            get { return (ModerationRule)(base[index]); }
            set { base[index] = value; }
        }

        public EMailModerationRule CreateEMailModerationRule()
        {
            return new EMailModerationRule();
        }

        public LocalModerationRule CreateLocalModerationRule()
        {
            return new LocalModerationRule();
        }
    }
}
