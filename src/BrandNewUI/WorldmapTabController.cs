/*
 * A map tab that does no init, uninit or update work, and hides itself in Awake so it starts
 * inactive.
 */
namespace BrandNewUI
{
    public class WorldmapTabController : TabAbstractController
    {
        public override TabType TabType
        {
            get
            {
                return TabType.Map;
            }
        }
        
        protected override void OnInit()
        {
            
        }

        protected override void OnUninit()
        {
            
        }

        protected override void OnUpdate()
        {
            
        }

        private void Awake()
        {
            SetActive(false);
        }
    }
}
