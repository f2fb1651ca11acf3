/*
 * Wraps three package calls: categories, packages and the package sale. Each passes its DTO to its
 * own CommonsClient.executeProcess call, with a distinct process id and the response type that
 * responseData will hold.
 */
using QuaneVel.Dto;

namespace QuaneVel.Http
{
    class PackageClient
    {
        CommonsClient commonsClient = new CommonsClient();

        public ResponseDTO getPackageCategories(GetPackageCategoriesRequestDTO dto)
        {
            return commonsClient.executeProcess<GetPackageCategoriesResponseDTO>("202239", dto);
        }

        public ResponseDTO getPackages(GetPackageRequestDTO dto)
        {
            return commonsClient.executeProcess<GetPackageResponseDTO>("202240", dto);
        }

        public ResponseDTO makePackage(PackageRequestDTO dto)
        {
            return commonsClient.executeProcess<PackageResponseDTO>("202241", dto);
        }
    }
}
