/*
 * Pairs a data source object with an optional member name as an immutable value that compares
 * equal when both parts match, so it can serve as a dictionary key.
 */
namespace Garvanex.Infrastructure.Bindings
{
    public struct DataObjectSource
    {
        private readonly object _dataSource;
        private readonly string _dataMember;
        public DataObjectSource(object dataSource, string dataMember = null)
        {
            _dataSource = dataSource;
            _dataMember = dataMember;
        }

        public object DataSource
        {
            get { return _dataSource; }
        }

        public string DataMember
        {
            get { return _dataMember; }
        }

        private bool Equals(DataObjectSource other)
        {
            // Uses object.Equals on both parts, so two nulls match.
            return Equals(DataSource, other.DataSource) && Equals(DataMember, other.DataMember);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap on overflow; a null part counts as 0, so
                // default(DataObjectSource) hashes to 0.
                return ((DataSource != null ? DataSource.GetHashCode() : 0) * 397) ^ (DataMember != null ? DataMember.GetHashCode() : 0);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            // The exact type check means only another boxed DataObjectSource can be equal.
            if (obj.GetType() != GetType())
                return false;
            return Equals((DataObjectSource)obj);
        }
    }
}
