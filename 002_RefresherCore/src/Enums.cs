/*
 * Small enums of the core: the platform the host runs on, how a form is posted, the outcome of
 * one advert's bump, and the kind of a help question.
 */
namespace RefresherCore
{
    public enum Platform
    {
        PC,
        Android,
        Windows
    }

    public enum PostType
    {
        HTML,
        JSON
    }

    public enum UpdateResult
    {
        NothingDone,
        Succeeded,
        Failed,
        Exception,
        OutOfCredits,
        CouldNotLoadAdvert,
        PhotoProcessingFailed,
        NoPhotosAttached,
        CouldNotUpdateDescription,
        ValidationFailed
    }

    public enum QuestionType
    {
        Normaal,
        Belangrijk
    }
}
