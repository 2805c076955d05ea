/*
 * Turns a parsed search query into a readable explanation by passing text fragments and linked
 * tokens to an IQueryDefinitionBuilder. Traverse filters out any-operator and notebook tokens. It
 * writes a match-count header and the any/all mode. It then runs ProcessTokens once for regular
 * tokens and once for negated ones, with an "and" fragment between them. ProcessTokens sorts
 * tokens into buckets by operator and writes each bucket after its localized lead-in. Due dates go
 * through BuildDueExplanation, and source, type and date tokens are shown through the attribute
 * lookup in GetUIStringForQueryToken.
 */
using System.Collections.Generic;
using Evernote.UI.Helper;
using Evernote.UI.Controllers;
using System.Windows.Documents;

namespace Evernote.UI.Entities
{
    public class QueryTokensInterpreter
    {
        /// <summary>
        /// Selects the ProcessTokens pass: the regular pass writes non-negated tokens plus every
        /// created, updated and due token, and the negated pass writes the remaining negated
        /// tokens.
        /// </summary>
        private enum TokenType { TokenTypeRegular=0, TokenTypeNegated }

        /// <summary>
        /// If the sequence is empty or holds only any and notebook tokens, nothing is written to
        /// builder, not even the header or SetAnyOrAll.
        /// </summary>
        public static void Traverse(IEnumerable<QueryToken> queryTokens, IQueryDefinitionBuilder builder)
        {
            bool anyOperatorExists = false;
            List<QueryToken> tokens = new List<QueryToken>();
            foreach (QueryToken token in queryTokens)
            {
                // An any token only switches the builder to match-any mode and is never shown
                // itself; notebook tokens are dropped and not explained.
                if (token.hasAnyOperator)
                {
                    anyOperatorExists = true;
                }
                else if (!token.hasNotebookOperator)
                {
                    tokens.Add(token);
                }
            }

            if (tokens.Count == 0)
                return;

            // The count stays 0 unless the builder is the panel controller; in that case the
            // panel's DataContext must be a QueryDefinition for the cast to succeed.
            int noteCount = 0;
            if (builder is Evernote.UI.UIControllers.QueryDefinitionPanelController)
            {
                UIControllers.QueryDefinitionPanelController controller = builder as UIControllers.QueryDefinitionPanelController;
                QueryDefinition queryDef = (QueryDefinition)controller.Control.queryDefPanel.DataContext;
                noteCount = queryDef.NotesCount;
            }

            // The resource string is a format pattern with NumeralsFormatter as the format
            // provider, so noteCount fills its placeholder through that formatter.
            Entities.Localization.NumeralsFormatter nf = new Entities.Localization.NumeralsFormatter();
            builder.AddText(string.Format(nf, Evernote.UI.Properties.Resources.QueryMatching, noteCount));
            builder.SetAnyOrAll(anyOperatorExists);
            // These counts decide which passes run. A negated created, updated or due token counts
            // as regular, because its date is written in the regular pass as a "before" phrase.
            // Example: a plain word, a negated tag and a negated created date give
            // addedTokensCount 2 and negTokensCount 1.
            int addedTokensCount = 0;
            int negTokensCount=0;
            foreach (QueryToken token in tokens)
            {
                if (token.Negated && !token.hasCreatedOperator && !token.hasUpdatedOperator && !token.hasDueOperator)
                {
                    ++negTokensCount;
                }
                else
                {
                    ++addedTokensCount;
                }
            }

            if (addedTokensCount>0)
            {
                builder.AddText(Evernote.UI.Properties.Resources.QueryOfTheFollowing + " ");
                ProcessTokens(builder, tokens, TokenType.TokenTypeRegular);
            }
            // Continuing the example, the output reads: header, of-the-following, the word,
            // created-before date, then and, none-of-the-following, the tag. The and fragment
            // appears only when both passes run.
            if (negTokensCount>0)
            {
                if (addedTokensCount>0)
                {
                    builder.AddText(Evernote.UI.Properties.Resources.QueryAnd + " ");
                }
                builder.AddText(Evernote.UI.Properties.Resources.QueryNoneOfTheFollowing + " ");
                ProcessTokens(builder, tokens, TokenType.TokenTypeNegated);
            }
        }

        /// <summary>
        /// Runs once per pass. Each token lands in at most one bucket, chosen by the first operator
        /// that matches. Buckets are written in a fixed order: titles, prefix words, phrases, tags,
        /// sources, types, created, updated, due, then other operators.
        /// </summary>
        static void ProcessTokens(IQueryDefinitionBuilder builder, IEnumerable<QueryToken> tokens, TokenType tokenType)
        {
            List<QueryToken> tagTokens = new List<QueryToken>();
            List<QueryToken> createdTokens = new List<QueryToken>();
            List<QueryToken> updatedTokens = new List<QueryToken>();
            List<QueryToken> dueTokens = new List<QueryToken>();
            List<QueryToken> titleTokens = new List<QueryToken>();
            List<QueryToken> typeTokens = new List<QueryToken>();
            List<QueryToken> sourceTokens = new List<QueryToken>();
            List<QueryToken> phraseTokens = new List<QueryToken>();
            List<QueryToken> prefixTokens = new List<QueryToken>();
            List<QueryToken> otherOperatorTokens = new List<QueryToken>();
            bool negated = (tokenType == TokenType.TokenTypeNegated);
            foreach (QueryToken token in tokens)
            {
                // Date tokens are collected only in the regular pass, whatever their Negated flag,
                // so negated dates are not repeated in the negated pass. Due tokens are written
                // after the updated tokens.
                if (!negated)
                {
                    if (token.hasCreatedOperator)
                    {
                        createdTokens.Add(token);
                    }
                    else if (token.hasUpdatedOperator)
                    {
                        updatedTokens.Add(token);
                    }
                    else if (token.hasDueOperator)
                    {
                        dueTokens.Add(token);
                    }
                }

                // Only tokens whose Negated flag matches the pass are bucketed here. The last
                // branch skips date tokens, which the block above already took, and splits the
                // rest into other operators, prefix words and plain phrases.
                if (token.Negated == negated)
                {
                    if (token.hasTagOperator)
                    {
                        tagTokens.Add(token);
                    }
                    else if (token.hasInTitleOperator)
                    {
                        titleTokens.Add(token);
                    }
                    else if (token.hasResourceOperator ||
                             token.hasEncryptionOperator ||
                             token.hasAttachmentOperator ||
                             token.hasToDoOperator)
                    {
                        typeTokens.Add(token);
                    }
                    else if (token.hasSourceOperator)
                    {
                        sourceTokens.Add(token);
                    }
                    else if (!token.hasCreatedOperator && !token.hasUpdatedOperator && !token.hasDueOperator)
                    {
                        // hasOperator is tested before IsPrefixMatch, so a token that is both goes
                        // to otherOperatorTokens.
                        if (token.hasOperator())
                        {
                            otherOperatorTokens.Add(token);
                        }
                        else if (token.IsPrefixMatch)
                        {
                            prefixTokens.Add(token);
                        }
                        else
                        {
                            phraseTokens.Add(token);
                        }
                    }
                }
            }

            if (titleTokens.Count > 0)
            {
                builder.AddText(Evernote.UI.Properties.Resources.QueryTitledWith);
                foreach (QueryToken token in titleTokens)
                {
                    builder.AddToken(token.TermWithoutStrippingQuotes, token);
                }
            }
            // The lead-in is singular or plural by count. Prefix terms are shown without their
            // wildcard, while titles, phrases and tags keep their quotes.
            if (prefixTokens.Count > 0)
            {
                if (prefixTokens.Count == 1)
                {
                    builder.AddText(Evernote.UI.Properties.Resources.QueryContainsWord);
                }
                else
                {
                    builder.AddText(Evernote.UI.Properties.Resources.QueryContainsWords);
                }
                foreach (QueryToken token in prefixTokens)
                {
                    builder.AddToken(token.TermWithoutWildcard, token);
                }
            }
            if (phraseTokens.Count > 0)
            {
                if (phraseTokens.Count == 1)
                {
                    builder.AddText(Evernote.UI.Properties.Resources.QueryContainsTheWord);
                }
                else
                {
                    builder.AddText(Evernote.UI.Properties.Resources.QueryContainsTheWords);
                }
                foreach (QueryToken token in phraseTokens)
                {
                    builder.AddToken(token.TermWithoutStrippingQuotes, token);
                }
            }
            if (tagTokens.Count > 0)
            {
                builder.AddText(Evernote.UI.Properties.Resources.QueryTaggedWith);
                foreach (QueryToken token in tagTokens)
                {
                    builder.AddToken(token.TermWithoutStrippingQuotes, token);
                }
            }
            // Source and type tokens show the looked-up attribute string, not their raw term.
            if (sourceTokens.Count > 0)
            {
                builder.AddText(Evernote.UI.Properties.Resources.QueryWithSourceOf);
                foreach (QueryToken token in sourceTokens)
                {
                    builder.AddToken(GetUIStringForQueryToken(token), token);
                }
            }
            if (typeTokens.Count > 0)
            {
                builder.AddText(Evernote.UI.Properties.Resources.QueryContaining);
                foreach (QueryToken token in typeTokens)
                {
                    builder.AddToken(GetUIStringForQueryToken(token), token);
                }
            }
            // Each date token gets its own lead-in: a negated one reads as "before" and any other
            // as "since".
            if (createdTokens.Count > 0)
            {
                foreach (QueryToken token in createdTokens)
                {
                    if (token.Negated)
                    {
                        builder.AddText(Evernote.UI.Properties.Resources.QueryCreatedBefore);
                    }
                    else
                    {
                        builder.AddText(Evernote.UI.Properties.Resources.QueryCreatedSince);
                    }
                    builder.AddToken(GetUIStringForQueryToken(token), token);
                }
            }
            if (updatedTokens.Count > 0)
            {
                foreach (QueryToken token in updatedTokens)
                {
                    if (token.Negated)
                    {
                        builder.AddText(Evernote.UI.Properties.Resources.QueryUpdatedBefore);
                    }
                    else
                    {
                        builder.AddText(Evernote.UI.Properties.Resources.QueryUpdatedSince);
                    }
                    builder.AddToken(GetUIStringForQueryToken(token), token);   
                }
            }
            // Called even with an empty list, in which case BuildDueExplanation writes nothing.
            BuildDueExplanation(dueTokens, builder);
            if (otherOperatorTokens.Count > 0)
            {
                builder.AddText(Evernote.UI.Properties.Resources.QueryWithAdvancedFilters);
                foreach (QueryToken token in otherOperatorTokens)
                {
                    // Advanced filters show tokenString as is, without the attribute lookup.
                    builder.AddToken(token.tokenString, token);
                }
            }
        }

        /// <summary>
        /// Phrases due dates by count. A single token gets the Due lead-in and shows its raw Term:
        /// a non-negated token reads "after" the term, a negated "day" becomes the in-the-past
        /// phrase, and other negated terms read "before" the term. With two or more tokens, each
        /// gets a due-since or due-before lead-in and the looked-up attribute string.
        /// </summary>
        static void BuildDueExplanation(List<QueryToken> dateTokens, IQueryDefinitionBuilder builder)
        {
            if (dateTokens.Count > 0) 
            {
                if (dateTokens.Count == 1)
                {
                    builder.AddText(Evernote.UI.Properties.Resources.SearchExplanation_Due);
                    QueryToken token = dateTokens[0];
                    if (!token.Negated)
                    {
                        builder.AddText(Evernote.UI.Properties.Resources.SearchExplanation_DateAfter);
                        builder.AddToken(token.Term, token);

                        return;
                    }

                    if (token.Term == "day")
                    {
                        // The in-the-past fragment is passed as the token's display text, so it
                        // stays linked to the token.
                        builder.AddToken(Evernote.UI.Properties.Resources.SearchExplanation_InThePast, token);
                    }
                    else
                    {
                        builder.AddText(Evernote.UI.Properties.Resources.SearchExplanation_DateBefore);
                        builder.AddToken(token.Term, token);
                    }
                }
                else
                {
                    foreach (QueryToken token in dateTokens)
                    {
                        if (token.Negated)
                        {
                            builder.AddText(Evernote.UI.Properties.Resources.QueryDueBefore);
                        }
                        else
                        {
                            builder.AddText(Evernote.UI.Properties.Resources.QueryDueSince);
                        }
                        builder.AddToken(GetUIStringForQueryToken(token), token);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the three relative day terms to localized today, tomorrow and yesterday strings;
        /// any other input, including null, falls to default and is returned unchanged.
        /// </summary>
        private static string GetDayFromToken(string token)
        {
            switch (token)
            {
                case "day":
                    return Evernote.UI.Properties.Resources.DateAttribute_Today;
                case "day+1":
                    return Evernote.UI.Properties.Resources.DateAttribute_Tomorrow;
                case "day-1":
                    return Evernote.UI.Properties.Resources.DateAttribute_Yesterday;
                default:
                    return token;
            }
        }

        /// <summary>
        /// Looks up tokenString in the current context's query-to-attribute mapping and falls back
        /// to Term when the lookup yields null. ApplicationController.Instance and its
        /// CurrentContext must exist before any explanation is built.
        /// </summary>
        private static string GetUIStringForQueryToken(QueryToken token)
        {
            return ApplicationController.Instance.CurrentContext.QueryToAttributeString.GetAttributeString(token.tokenString) ?? token.Term;
        }
    }
}
