namespace FenlaVan.Core.Document
{
    /// <summary>
    /// A node kept in its document's BodyItems under an ID unique in the document.
    /// </summary>
    public abstract class Big2BodyItem : Big2Node
    {
        protected Big2BodyItem(Big2Document document, string id)
            : base(document, id)
        {
        }
    }
}
