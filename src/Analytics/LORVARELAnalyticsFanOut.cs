/*
 * Routes one analytics event to each backend stage whose event interface it implements, and
 * returns a report that wraps the crunchy stage's result. One event can reach several stages in a
 * single call. The Facebook stage is optional and is skipped when absent. The fan-out compares and
 * hashes by its five stages, so fan-outs built from equal stages are equal and hash alike.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics
{
    public class LORVARELAnalyticsFanOut :
        LORVARELAnalyticsPipelineStage<IAnalyticsEvent, LORVARELAnalyticsReport>,
        LORVARELAnalyticsPipelineStage<IAnalyticsEvent>,
        IEquatable<LORVARELAnalyticsFanOut>
    {
        /// <summary>
        /// A shared placeholder result, reused for every event that is not an ICrunchyEvent, so
        /// that each report carries a crunchy result.
        /// </summary>
        private static readonly LazyVal<Future<bool>> crunchyNotSubmitted =
            F.lazyLift(Future<bool>.unfulfilled);

        public readonly LORVARELAnalyticsPipelineStage<IConvertableToGA> ga;
        public readonly LORVARELAnalyticsPipelineStage<IFirebaseEvent> firebase;
        public readonly LORVARELAnalyticsPipelineStage<IFlurryEvent> flurry;
        public readonly LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy;
        public readonly Option<LORVARELAnalyticsPipelineStage<IFacebookEvent>> facebook;

        public LORVARELAnalyticsReport report(IAnalyticsEvent data)
        {
            // These checks are independent rather than else-if, so an event that implements
            // several interfaces is reported to every matching stage, in this order.
            if (data is IConvertableToGA convertable)
                ga.report(convertable);

            if (data is IFirebaseEvent firebaseEvent) 
                firebase.report(firebaseEvent);

            if (data is IFlurryEvent flurryEvent)
                flurry.report(flurryEvent);

            // The event goes to Facebook only when its type matches and the optional stage is
            // present.
            if (data is IFacebookEvent facebookEvent && facebook.valueOut(out var fb))
                fb.report(facebookEvent);

            // Only the crunchy stage's result is returned to the caller.
            var report = crunchyNotSubmitted;
            if (data is ICrunchyEvent crunchyEvent)
                report = crunchy.report(crunchyEvent);

            return new LORVARELAnalyticsReport(report);
        }

        /// <summary>
        /// This explicit implementation lets the fan-out serve where no report is wanted; it runs
        /// the same routing and discards the report.
        /// </summary>
        void LORVARELAnalyticsPipelineStage<IAnalyticsEvent>.report(IAnalyticsEvent data) => report(data);

        public LORVARELAnalyticsFanOut(LORVARELAnalyticsPipelineStage<IConvertableToGA> ga, LORVARELAnalyticsPipelineStage<IFirebaseEvent> firebase, LORVARELAnalyticsPipelineStage<IFlurryEvent> flurry, LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy, Option<LORVARELAnalyticsPipelineStage<IFacebookEvent>> facebook)
        {
            this.ga = ga;
            this.firebase = firebase;
            this.flurry = flurry;
            this.crunchy = crunchy;
            this.facebook = facebook;
        }
        
        public override string ToString() => 
            $"LORVARELAnalyticsFanOut(ga: {ga}, firebase: {firebase}, flurry: {flurry}, crunchy: {crunchy}, facebook: {facebook})";
        
        /// <summary>
        /// Mixes the five stage hashes by multiplying by 397 and xoring; unchecked lets the
        /// arithmetic wrap on overflow instead of throwing. facebook is an Option, so it needs no
        /// null check.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int hashCode = 0;
                hashCode = (hashCode * 397) ^ (ga != null ? ga.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (firebase != null ? firebase.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (flurry != null ? flurry.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (crunchy != null ? crunchy.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ facebook.GetHashCode();
                return hashCode;
            }
        }
        
        /// <summary>
        /// Calls Equals directly on other and on this instance's stages, so all of them must be
        /// non-null.
        /// </summary>
        public bool Equals(LORVARELAnalyticsFanOut other) => 
            ga.Equals(other.ga) && firebase.Equals(other.firebase) && flurry.Equals(other.flurry) && crunchy.Equals(other.crunchy) && facebook.Equals(other.facebook);
        
        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return ReferenceEquals(this, obj) || obj is LORVARELAnalyticsFanOut && Equals((LORVARELAnalyticsFanOut) obj);
        }
        
        /// <summary>
        /// Both operators go through the static object.Equals, which handles null operands before
        /// calling the override above.
        /// </summary>
        public static bool operator ==(LORVARELAnalyticsFanOut left, LORVARELAnalyticsFanOut right) => Equals(left, right);
        public static bool operator !=(LORVARELAnalyticsFanOut left, LORVARELAnalyticsFanOut right) => !Equals(left, right);
    }
}
