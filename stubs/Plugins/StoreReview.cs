// Stand-in for Plugin.StoreReview (CrossStoreReview.Current): the app store's review prompt. There is no store
// here: each request is recorded, and the answer is that no review was left.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview.Abstractions
{
    public enum ReviewStatus
    {
        Error,
        Succeeded,
        Canceled
    }

    public interface IStoreReview
    {
        Task<ReviewStatus> RequestReview(bool testMode);
    }
}

namespace Plugin.StoreReview
{
    public class StoreReviewImplementation : IStoreReview
    {
        readonly List<(DateTime At, bool TestMode)> requests = new List<(DateTime, bool)>();

        public IReadOnlyList<(DateTime At, bool TestMode)> Requests
        {
            get
            {
                lock (requests)
                    return requests.ToArray();
            }
        }

        public Task<ReviewStatus> RequestReview(bool testMode)
        {
            lock (requests)
                requests.Add((DateTime.Now, testMode));
            return Task.FromResult(ReviewStatus.Canceled);
        }
    }

    public static class CrossStoreReview
    {
        static readonly Lazy<IStoreReview> implementation = new Lazy<IStoreReview>(() => new StoreReviewImplementation());

        public static IStoreReview Current => implementation.Value;
    }
}
