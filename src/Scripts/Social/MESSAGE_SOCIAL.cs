// What XSocial answers about sign-in and achievements
public enum MESSAGE_SOCIAL
{
    user_authenticated,
    failed_autentichation,
    achievements_ready,
    achievements_no_found
}
